using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using OAuthAgent.ViewModels;

namespace OAuthAgent
{
    /// <summary>
    /// Names shared between service registration and outgoing provider requests.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The name of the HTTP client (for IdentityServer communications) (i.e. "IdentityServerClient").
        /// </summary>
        public const string HttpClientName = "IdentityServerClient";

        /// <summary>
        /// These values are wire parameter names and must match what the provider's endpoint
        /// expects.
        /// </summary>
        public static class TokenIntrospectionRequest
        {
            /// <summary>
            /// The name of the token introspection refresh token (i.e. "refresh_token").
            /// </summary>
            public const string RefreshToken = "refresh_token";

            /// <summary>
            /// The name of your client used by the introspection endpoint to 
            /// authenticate (i.e. "token_client_id").
            /// </summary>
            public const string TokenClientId = "token_client_id";

            /// <summary>
            /// The secret your client uses to authenticate at the introspection 
            /// endpoint (i.e. "token_client_secret").
            /// </summary>
            public const string TokenClientSecret = "token_client_secret";
        }
    }
}
