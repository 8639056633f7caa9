namespace MideNo.Identity.Configuration
{
    /// <summary>
    /// Specifies the SAML authentication binding type.
    /// </summary>
    public enum SamlBinding
    {
        /// <summary>
        /// Uses HTTP Redirect binding.
        /// </summary>
        HttpRedirect = 0,

        /// <summary>
        /// Uses HTTP POST binding.
        /// </summary>
        HttpPost = 1
    }

    /// <summary>
    /// Specifies the SAML identity provider type for pre-configured settings.
    /// </summary>
    public enum SamlProviderType
    {
        /// <summary>
        /// Custom configuration.
        /// </summary>
        Generic = 0,

        /// <summary>
        /// Microsoft Entra ID (formerly Azure Active Directory).
        /// </summary>
        MicrosoftEntraId = 1,

        /// <summary>
        /// Okta Identity Provider.
        /// </summary>
        Okta = 2,

        /// <summary>
        /// Active Directory Federation Services.
        /// </summary>
        ADFS = 3,

        /// <summary>
        /// OneLogin Identity Provider.
        /// </summary>
        OneLogin = 4,

        /// <summary>
        /// Auth0 Identity Provider.
        /// </summary>
        Auth0 = 5,

        /// <summary>
        /// Ping Identity (PingFederate).
        /// </summary>
        PingIdentity = 6,

        /// <summary>
        /// Shibboleth Identity Provider.
        /// </summary>
        Shibboleth = 7
    }
}
