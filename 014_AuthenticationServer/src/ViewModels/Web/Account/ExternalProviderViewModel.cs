namespace AuthenticationServer.ViewModels.Web.Account
{
    /// <summary>
    /// A sign-in scheme other than the local accounts (LDAP, SAML).
    /// </summary>
    public class ExternalProviderViewModel
    {
        public string DisplayName { get; set; }

        public string AuthenticationScheme { get; set; }
    }
}
