/*
 * Treats a token as a JWT whenever it contains at least one dot.
 */
namespace OAuthAgent.Extensions
{
    public static class TokenExtensions
    {
        public static bool IsJwtToken(this string token) => token.Contains('.');
    }
}
