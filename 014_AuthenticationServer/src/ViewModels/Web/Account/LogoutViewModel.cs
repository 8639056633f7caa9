namespace AuthenticationServer.ViewModels.Web.Account
{
    /// <summary>
    /// The sign-out form.
    /// </summary>
    public class LogoutInputModel
    {
        public string LogoutId { get; set; }
    }

    /// <summary>
    /// The sign-out page, which asks before signing out when the prompt is on.
    /// </summary>
    public class LogoutViewModel : LogoutInputModel
    {
        public bool ShowLogoutPrompt { get; set; } = true;
    }

    /// <summary>
    /// The page after sign-out, with the way back to the client.
    /// </summary>
    public class LoggedOutViewModel
    {
        public string PostLogoutRedirectUri { get; set; }

        public string ClientName { get; set; }

        public string SignOutIframeUrl { get; set; }

        public bool AutomaticRedirectAfterSignOut { get; set; }

        public string LogoutId { get; set; }

        public string ExternalAuthenticationScheme { get; set; }

        public bool TriggerExternalSignOut => ExternalAuthenticationScheme != null;
    }
}
