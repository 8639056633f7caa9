namespace AuthenticationServer.ViewModels.Web.Account
{
    /// <summary>
    /// A page that sends the browser on to a client's URL.
    /// </summary>
    public class RedirectViewModel
    {
        public string RedirectUrl { get; set; }
    }
}
