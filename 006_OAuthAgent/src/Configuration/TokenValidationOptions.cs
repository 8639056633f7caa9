namespace OAuthAgent.Configuration
{
    /// <summary>
    /// Access and ID token validation configuration class.
    /// </summary>
    public class TokenValidationOptions
    {        
        /// <summary>
        /// Gets/sets if the validation of the access token hash value is required for a token response (default: false).
        /// </summary>
        public bool RequireAccessTokenHash { get; set; }
    }
}
