/*
 * Extends IdentityServer's refresh token service with a lookup of a refresh token's expiration by
 * its handle.
 */
using Duende.IdentityServer.Services;
using System.Threading.Tasks;

namespace AuthenticationServer.Services.Token
{
    public interface IRefreshTokenService : Duende.IdentityServer.Services.IRefreshTokenService
    {
        Task<TokenExpirationResult> GetRefreshTokenExpirationAsync(string tokenHandle);
    }
}
