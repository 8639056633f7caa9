/*
 * Reports access and refresh token validity and the refresh token's expiry, when known.
 */
namespace OAuthAgent.Results
{
    public class TokenValidationResult
    {
        public bool IsAccessTokenValid { get; set; } = default!;
        
        public bool IsRefreshTokenValid { get; set; } = default!;
        
        public long? RefreshTokenExpiration { get; set; }
    }
}
