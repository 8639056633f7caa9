/*
 * Adds a lookup of a refresh token's expiry time to the library's refresh token service. It
 * fetches the stored grant by handle and returns its creation time plus its lifetime, or an
 * invalid_grant error result when no grant is found. TokenExpirationResult carries either outcome.
 */
using Duende.IdentityServer.Services;
using System.Threading.Tasks;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Stores;
using Duende.IdentityServer.Stores.Serialization;
using Microsoft.Extensions.Logging;
using System;
using Duende.IdentityServer;

namespace AuthenticationServer.Services.Token
{
    /// <summary>
    /// Inherited from the <see href="https://github.com/DuendeSoftware/IdentityServer/blob/master/src/IdentityServer4/Services/Default/DefaultRefreshTokenService.cs">DefaultRefreshTokenService</see>.
    /// Adds a lookup of the refresh token expiration.
    /// </summary>
    public class RefreshTokenService : DefaultRefreshTokenService, IRefreshTokenService
    {
        public RefreshTokenService(IRefreshTokenStore refreshTokenStore, IProfileService profile, IClock clock, PersistentGrantOptions options, ILogger<DefaultRefreshTokenService> logger) : base(refreshTokenStore, profile, clock, options, logger)
        {
        }

        /// <summary>
        /// Get Refresh Token expiration
        /// </summary>
        /// <param name="tokenHandle"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task<TokenExpirationResult> GetRefreshTokenExpirationAsync(string tokenHandle)
        {
            // Built up front and returned only when the store finds no grant.
            var invalidGrant = new TokenExpirationResult { IsError = true, Error = "invalid_grant" };
            Logger.LogTrace("Start get refresh token expiration");

            // Whitespace-only handles are also rejected with ArgumentNullException, not with an
            // error result.
            if (string.IsNullOrWhiteSpace(tokenHandle))
            {
                throw new ArgumentNullException(nameof(tokenHandle));
            }

            var oldGrant = await RefreshTokenStore.GetRefreshTokenAsync(tokenHandle);
            if (oldGrant == null)
            {
                Logger.LogWarning("Invalid refresh token");
                return invalidGrant;
            }

            // The expiry is creation time plus lifetime in seconds. A token created at 10:00:00
            // with a lifetime of 3600 expires at 11:00:00.
            return new TokenExpirationResult
            {
                IsError = false,
                Expiration = oldGrant.CreationTime.AddSeconds(oldGrant.Lifetime)
            };
        }
    }

    public class TokenExpirationResult
    {
        public string Error { get; set; }
        public string ErrorDescription { get; set; }
        public DateTime Expiration { get; set; }
        /// <summary>
        /// Defaults to true, so a new instance reads as an error until IsError is set to false.
        /// </summary>
        public bool IsError { get; set; } = true;
    }
}
