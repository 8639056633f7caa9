using Extensions.Cryptography.Attributes;
using Duende.IdentityServer.Models;

namespace AuthenticationServer.Configuration
{
    /// <summary>
    /// Configuration options for authentication.
    /// </summary>
    public class AuthenticationOptions : Core.Api.Authentication.AuthenticationOptions
    {
        /// <summary>
        /// Gets or sets the lifetime in seconds of an access token instance.
        /// </summary>
        /// <returns>The default value of this property is 75 minutes (4,500 seconds).</returns>
        public int? CMTokenExpiration { get; set; }

        /// <summary>
        /// Gets or sets the lifetime in seconds of a refresh token instance.
        /// </summary>
        /// <returns>The default value of this property is 30 days (2,592,000 seconds).</returns>
        public int? CMRefreshExpiration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the refresh token lifetime uses sliding expiration.
        /// </summary>
        public bool? CMSlidingExpiration { get; set; }

        /// <summary>
        /// Gets or sets the type of access token to create when the ResourceOwnerPassword or Authorization Code-PKCE flow are used to create an access token.
        /// </summary>
        /// <returns>The default value of this property is JWT type.</returns>
        public AccessTokenType? CMTokenType { get; set; }
    }
}
