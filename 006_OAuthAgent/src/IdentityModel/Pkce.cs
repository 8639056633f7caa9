/*
 * Holds a PKCE code verifier together with its matching code challenge.
 */
namespace OAuthAgent.IdentityModel
{
    public class Pkce
    {
        public string CodeVerifier { get; set; } = default!;
        public string CodeChallenge { get; set; } = default!;
    }
}
