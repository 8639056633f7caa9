/*
 * Groups an authorize URL with its state value, PKCE code verifier and redirect URI.
 */
namespace OAuthAgent.Results
{
    public class AuthorizeState
    {
        public string Url { get; set; } = default!;
        
        public string State { get; set; } = default!;

        public string CodeVerifier { get; set; } = default!;

        public string RedirectUri { get; set; } = default!;
    }
}
