/*
 * Adds a refresh token and separate token client credentials, sent as extra introspection form
 * fields.
 */
using Duende.IdentityModel.Client;

namespace OAuthAgent.Extensions
{
    public class TokensIntrospectionRequest : TokenIntrospectionRequest
    {
        public string? RefreshToken { get; set; }
        
        public string? TokenClientId { get; set; }
        
        public string? TokenClientSecret { get; set; }
    }
}
