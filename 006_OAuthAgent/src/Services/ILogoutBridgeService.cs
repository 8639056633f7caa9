using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.IdentityModel.JsonWebTokens;

namespace OAuthAgent.Services
{
    public interface ILogoutBridgeService
    {
        /// <summary>
        /// effectiveAccessFingerprint is optional. The other arguments are the session's access,
        /// refresh and ID tokens.
        /// </summary>
        Task<string> CreateBridgeTokenAsync(string accessToken, string refreshToken, string identityToken, string effectiveAccessFingerprint = null);
        /// <summary>
        /// Create a token for logout of current window and also replacing current access token in other windows.
        /// </summary>
        Task<string> CreateRelayTokenAsync(string accessToken, string refreshToken, string identityToken, string vcmWindowId, string logoutRequestToken);

        /// <summary>
        /// Request logout of the associated session (access and refresh tokens) for one window.
        /// </summary>
        bool RequestLogoutForBridgeToken(string bridgeToken);
        /// <summary>
        /// Takes the same three session tokens used to create bridge tokens.
        /// </summary>
        Task InvalidateBridgeTokensAsync(string accessToken, string refreshToken, string identityToken);
        bool IsBridgeTokenLoggedIn(string bridgeToken);
        LogoutBridgeStatus GetBridgeStatus(string bridgeToken);
        /// <summary>
        /// Takes the same values passed to CreateRelayTokenAsync, plus the relay token being
        /// checked.
        /// </summary>
        Task<bool> ValidateRelayTokenAsync(string relayToken, string accessToken, string refreshToken, string identityToken, string vcmWindowId, string logoutRequestToken);


        /// <summary>
        /// Whether any window associated with the session currently has an outstanding
        /// logout request.
        /// </summary>
        Task<bool> HasPendingLogoutRequestAsync(string accessToken, string refreshToken, string identityToken, IEnumerable<string> bridgeTokens);
    }
}
