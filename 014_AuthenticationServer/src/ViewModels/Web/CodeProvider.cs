/*
 * Lists the two code providers, Email and Phone.
 */
namespace AuthenticationServer.ViewModels.Web
{
    public enum CodeProvider
    {
        Email,
        Phone
    }
}
