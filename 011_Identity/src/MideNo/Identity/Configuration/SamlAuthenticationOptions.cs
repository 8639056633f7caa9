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
        /// Custom configuration (the name the API uses).
        /// </summary>
        Custom = Generic,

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

    /// <summary>
    /// SAML authentication settings; the "Saml" configuration section.
    /// </summary>
    public class SamlAuthenticationOptions : Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, global::Core.Models.IModel<string>
    {
        /// <summary>Gets or sets the id of the stored configuration.</summary>
        public string Id { get; set; }

        /// <summary>Gets or sets whether SAML sign-in is enabled.</summary>
        public bool Enabled { get; set; }

        /// <summary>Gets or sets the display name of the provider.</summary>
        public string DisplayName { get; set; }

        /// <summary>Gets or sets the provider type.</summary>
        public SamlProviderType ProviderType { get; set; }

        /// <summary>Gets or sets this service provider's entity id.</summary>
        public string EntityId { get; set; }

        /// <summary>Gets or sets the identity provider's metadata URL.</summary>
        public string IdpMetadataUrl { get; set; }

        /// <summary>Gets or sets the identity provider's metadata XML.</summary>
        public string IdpMetadataXml { get; set; }

        /// <summary>Gets or sets the assertion consumer service URL.</summary>
        public string AssertionConsumerServiceUrl { get; set; }

        /// <summary>Gets or sets the single logout service URL.</summary>
        public string SingleLogoutServiceUrl { get; set; }

        /// <summary>Gets or sets the binding of authentication requests.</summary>
        public SamlBinding AuthnRequestBinding { get; set; }

        /// <summary>Gets or sets whether assertions must be signed.</summary>
        public bool WantAssertionsSigned { get; set; } = true;

        /// <summary>Gets or sets whether responses must be signed.</summary>
        public bool WantResponseSigned { get; set; } = true;

        /// <summary>Gets or sets whether authentication requests are signed.</summary>
        public bool SignAuthenticationRequests { get; set; }

        /// <summary>Gets or sets the name id format.</summary>
        public string NameIdFormat { get; set; }

        /// <summary>Gets or sets the signing certificate path.</summary>
        public string SigningCertificatePath { get; set; }

        /// <summary>Gets or sets the signing certificate password.</summary>
        public string SigningCertificatePassword { get; set; }

        /// <summary>Gets or sets the encryption certificate path.</summary>
        public string EncryptionCertificatePath { get; set; }

        /// <summary>Gets or sets the encryption certificate password.</summary>
        public string EncryptionCertificatePassword { get; set; }

        /// <summary>Gets or sets claim types by SAML attribute name.</summary>
        public System.Collections.Generic.Dictionary<string, string> AttributeMapping { get; set; } = new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>Gets or sets whether responses the service provider did not ask for are accepted.</summary>
        public bool AllowUnsolicitedAuthnResponse { get; set; }

        /// <summary>Gets or sets the clock skew tolerance.</summary>
        public System.TimeSpan ClockSkewTolerance { get; set; } = System.TimeSpan.FromMinutes(2);

        /// <summary>Gets or sets whether SAML errors are shown at sign-in.</summary>
        public bool DisplaySamlErrors { get; set; }

        /// <summary>Gets or sets the scheme the signed-in user is kept in.</summary>
        public string SignInScheme { get; set; }

        /// <summary>Gets or sets the path the SAML endpoints are served under.</summary>
        public string ModulePath { get; set; }

        /// <summary>Gets or sets the binding of the identity provider (HttpRedirect, HttpPost).</summary>
        public string BindingType { get; set; }

        /// <summary>Gets or sets the identity provider's entity id, when there is no metadata.</summary>
        public string IdpEntityId { get; set; }

        /// <summary>Gets or sets the identity provider's single sign-on URL, when there is no metadata.</summary>
        public string SingleSignOnServiceUrl { get; set; }

        /// <summary>Gets or sets the identity provider's signing certificate path.</summary>
        public string IdpSigningCertificatePath { get; set; }

        /// <summary>Gets or sets the identity provider's signing certificate password.</summary>
        public string IdpSigningCertificatePassword { get; set; }

        /// <summary>Gets or sets the identity provider's metadata XML (the API's name for it).</summary>
        public string MetadataXml { get => IdpMetadataXml; set => IdpMetadataXml = value; }

        /// <summary>Gets or sets the default access of users signed in through SAML.</summary>
        public string DefaultAccess { get; set; }

        /// <summary>Gets or sets the attributes a response must carry.</summary>
        public System.Collections.Generic.List<string> RequiredAttributes { get; set; } = new System.Collections.Generic.List<string>();

        /// <summary>Gets or sets the sign-in page the handler sends users back to.</summary>
        public string LoginUrl { get; set; }
    }
}
