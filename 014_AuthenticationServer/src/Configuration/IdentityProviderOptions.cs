using Microsoft.AspNetCore.Http;

namespace AuthenticationServer.Configuration
{
    /// <summary>
    ///     Options that are related to the identity provide
    /// </summary>
    public class IdentityProviderOptions
    {
        /// <summary>
        ///     Gets or sets the certificate.
        /// </summary>
        /// <value>
        ///     The certificate.
        /// </value>
        public Core.Configuration.ClientCertificate Certificate { get; set; }

        /// <summary>
        ///     Gets or sets the default redirect.
        /// </summary>
        /// <value>
        ///     The default redirect.
        /// </value>
        public string DefaultRedirect { get; set; }

        /// <summary>
        ///     Gets or sets the issuer.
        /// </summary>
        /// <value>
        ///     The issuer.
        /// </value>
        public string Issuer { get; set; }

        /// <summary>
        /// Gets or sets the authentication mode.
        /// </summary>
        /// <value>
        /// The authentication mode.
        /// </value>
        public Identity.Configuration.AuthenticationMode AuthenticationMode { get; set; } = Identity.Configuration.AuthenticationMode.WindowsAndDatabase;

        /// <summary>
        ///     Gets or sets a value indicating whether [allow remember me].
        /// </summary>
        /// <value>
        ///     <c>true</c> if [allow remember me]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowRememberMe { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether [automatic redirect after sign out].
        /// </summary>
        /// <value>
        /// <c>true</c> if [automatic redirect after sign out]; otherwise, <c>false</c>.
        /// </value>
        public bool AutomaticRedirectAfterSignOut { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether [enable offline access].
        /// </summary>
        /// <value>
        /// <c>true</c> if [enable offline access]; otherwise, <c>false</c>.
        /// </value>
        public bool EnableOfflineAccess { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether [show logout prompt].
        /// Set this to false to automatically redirect after a successful logout.
        /// </summary>
        /// <value>
        /// <c>true</c> if [show logout prompt]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowLogoutPrompt { get; set; }

        /// <summary>
        /// Gets or sets the cookie secure policy.
        /// </summary>
        /// <value>
        /// The cookie secure policy.
        /// </value>
        public CookieSecurePolicy? CookieSecurePolicy { get; set; }

        /// <summary>
        /// Gets or sets the session cookie options.
        /// </summary>
        /// <value>
        /// The session cookie options.
        /// </value>
        public SessionOptions Session { get; set; } = new SessionOptions();

        /// <summary>
        /// Gets or sets the known proxies.
        /// </summary>
        /// <value>
        /// The known proxies.
        /// </value>
        public List<string> Proxies { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the events configuration.
        /// </summary>
        public EventsOptions Events { get; set; } = new EventsOptions();
    }
}
