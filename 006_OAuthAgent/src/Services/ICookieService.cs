/*
 * Contract for the agent's cookies. For a given HttpContext, it stores and reads the access,
 * refresh and identity tokens, the login code verifier and state, and the antiforgery token. It
 * also turns arbitrary values into encrypted cookie strings and back.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using OAuthAgent.Services.Encryption;
using Microsoft.Extensions.Options;
using OAuthAgent.Configuration;
using System.Net.Sockets;
using Microsoft.AspNetCore.Antiforgery;

namespace OAuthAgent.Services
{
    public interface ICookieService
    {        
        Task<string> CreateEncryptedCookieAsync<T>(T value);
        Task<T> DecryptCookieValueAsync<T>(string cookieValue);
        Task<string> GetAccessTokenFromCookieAsync(HttpContext context);
        Task<string> GetRefreshTokenFromCookieAsync(HttpContext context);
        Task<string> GetIdentityTokenFromCookieAsync(HttpContext context);
        Task SaveAccessTokenCookieAsync(HttpContext context, string accessToken);
        Task SaveRefreshTokenCookieAsync(HttpContext context, string refreshToken);
        Task SaveIdentityTokenCookieAsync(HttpContext context, string identityToken);
        /// <summary>
        /// Stores the PKCE code verifier and state as one login cookie, which
        /// DeleteLoginCookieAsync clears separately.
        /// </summary>
        Task SaveLoginCookieAsync(HttpContext context, string codeVerifier, string state);
        Task SaveAntiforgeryCookieAsync(HttpContext context, string antiforgeryToken);
        Task DeleteCookiesAsync(HttpContext httpContext);
        Task DeleteLoginCookieAsync(HttpContext httpContext);
        Task<string> DecryptCookieValueAsync(string cookieValue);
    }
}
