using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Duende.IdentityModel.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using OAuthAgent.Configuration;
using OAuthAgent.Results;
using Microsoft.Extensions.Caching.Distributed;
using OAuthAgent.IdentityModel;
using OAuthAgent.Services.Token;
using Duende.IdentityModel;
using System.Runtime.CompilerServices;
using Microsoft.IdentityModel.JsonWebTokens;
using Extensions.Cryptography;
using System.Linq;
using System.Security.Claims;

namespace OAuthAgent.Services
{
    /// <summary>
    /// Operations report failure through OAuthResult Succeeded and Error. UserInfoController checks
    /// these rather than catching exceptions.
    /// </summary>
    public interface IOidcService
    {                
        /// <summary>
        /// Start the authorization process.
        /// </summary>
        /// <param name="baseUrl">The base URL for the host server.</param>
        /// <param name="frontChannelParameters">Additional parameters to be sent to the authority's authentication endpoint on each authentication request.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/></param>
        /// <returns>An <see cref="AuthorizeState"/>.</returns>
        Task<AuthorizeState> CreateAuthorizeStateAsync(string baseUrl, Parameters frontChannelParameters, CancellationToken cancellationToken = default);

        /// <summary>
        /// Requests an access token.
        /// </summary>
        /// <param name="code">The authorization code.</param>
        /// <param name="codeVerifier">The PKCE code verifier.</param>
        /// <param name="baseUrl">The base URL for the host server.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/>.</param>
        Task<OAuthResult<TokenResponse>> RequestTokenAsync(string code, string codeVerifier, string baseUrl = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Creates a logout URL.
        /// </summary>
        /// <param name="idTokenHint">The ID token to be used as a hint when signing off.</param>
        /// <param name="baseUrl">The base URL for the host server.</param>
        /// <param name="postLogoutRedirectUri">The URL to redirect the user to after signing off.</param>
        /// <param name="useDefaultPostLogoutRedirectUri">If false, the provider's authentication scheme post logout redirect URI will not be used.  If true, the <paramref name="postLogoutRedirectUri"/> will be used.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/>.</param>
        /// <returns>The logout URL to present to the user's browser.</returns>
        Task<string> CreateLogoutUrlAsync(string idTokenHint = null, string baseUrl = null, string postLogoutRedirectUri = null, bool useDefaultPostLogoutRedirectUri = true, CancellationToken cancellationToken = default);

        /// <summary>
        /// Refreshes an access token.
        /// </summary>
        /// <param name="refreshToken">The refresh token to use to request a new access token.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/>.</param>
        /// <returns>A <see cref="TokenResponse"/>.</returns>        
        Task<OAuthResult<TokenResponse>> RefreshTokenAsync(string refreshToken, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a collection of claims from an OpenID Connect ID token.
        /// </summary>        
        /// <param name="identityToken">The ID token.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/>.</param>
        /// <returns>A collection of claims.</returns>
        Task<OAuthResult<IList<System.Security.Claims.Claim>>> GetIdentityTokenClaimsAsync(string identityToken, CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets a collection of user info claims using a supplied access token.
        /// </summary>        
        /// <param name="accessToken">The access token.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/>.</param>
        /// <returns>A collection of claims.</returns>
        Task<OAuthResult<IList<System.Security.Claims.Claim>>> GetUserInfoAsync(string accessToken, CancellationToken cancellationToken = default);

        /// <summary>
        /// Validates an access token.
        /// </summary>
        /// <param name="accessToken">The access token to validate</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/>.</param>
        /// <returns>A result indicating if the token was valid.</returns>
        Task<OAuthResult<bool>> IsAccessTokenValid(string accessToken, CancellationToken cancellationToken = default);

        /// <summary>
        /// Revokes an access or refresh token.
        /// </summary>
        /// <param name="token">The token to revoke.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/>.</param>
        /// <returns>The OAuth result of the operation.</returns>
        Task<OAuthResult> RevokeTokenAsync(string token, CancellationToken cancellationToken = default);
                
        /// <summary>
        /// Validates both access and refresh tokens and can refresh expired access tokens.
        /// </summary>
        /// <param name="accessToken">An access token.</param>
        /// <param name="refreshToken">A refresh token.</param>
        /// <param name="cancellationToken">A <see cref="System.Threading.CancellationToken"/> that can be used by other objects or 
        /// threads to receive notice of cancellation.</param>
        Task<OAuthResult<TokenValidationResult>> AreTokensValid(string accessToken, string refreshToken, CancellationToken cancellationToken = default);
    }
}
