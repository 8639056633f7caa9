using Duende.IdentityServer.Models;

namespace AuthenticationServer.ViewModels.Web
{
    /// <summary>
    /// The error page.
    /// </summary>
    public class ErrorViewModel
    {
        public ErrorMessage Error { get; set; }
    }
}
