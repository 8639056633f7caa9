/*
 * Tests whether a provider name is "Saml" ignoring case, so "SAML" matches. Null or empty gives
 * false.
 */
using System;

namespace AuthenticationServer.Extensions
{
    public static class SamlExtensions
    {
        public static bool IsSaml(this string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return false;
            }
            return string.Equals(source, "Saml", StringComparison.OrdinalIgnoreCase);
        }
    }
}
