using Extensions.Cryptography.Configuration;
using Microsoft.AspNetCore.Http;
using OAuthAgent.Configuration;
using Core;
using Core.Api.Security;

namespace OAuthAgent.Configuration
{
    /// <summary>
    /// Application configuration options.
    /// </summary>
    public class OAuthAgentOptions : CryptographyKeyOptions
    {        
        #region PROPERTIES
        /// <summary>
        /// Gets the configured application encryption key.
        /// </summary>
        public string EncryptionKey
        {
            // The value is looked up in Keys on every read, so changes to Keys show up at once.
            get
            {
                // Null when Keys has no "token.key" entry. No default key is ever supplied.
                return Keys.TryGetValue("token.key", out var value) ? value : null;
            }
        }

        /// <summary>
        /// Gets/sets the API name prefix used when creating cookies (default: "OAUTHAGENT").
        /// </summary>
        public string NamePrefix { get; set; } = "OAUTHAGENT";

        /// <summary>
        /// Gets/sets API cookie options.
        /// </summary>
        public CookieOptions Cookie { get; set; } = new CookieOptions
        {
            SameSite = SameSiteMode.Strict,
            HttpOnly = true
        };

        /// <summary>
        /// Gets/sets API antiforgery options.
        /// </summary>
        public AntiforgeryOptions Antiforgery { get; set; } = new AntiforgeryOptions();

        /// <summary>
        /// Gets/sets API authentication options.
        /// </summary>
        public AuthenticationOptions Authentication { get; set; } = new AuthenticationOptions();

        /// <summary>
        /// Gets/sets the access and ID token validation options.
        /// </summary>
        public TokenValidationOptions Validation { get; set; } = new TokenValidationOptions();

        /// <summary>
        /// Gets/sets app HSTS options.
        /// </summary>
        public HstsOptions Hsts { get; set; } = new HstsOptions();
        #endregion
    }
}
