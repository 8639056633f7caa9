/*
 * Tests whether a provider name is exactly "Ldap" with a case-sensitive ordinal comparison. Null
 * or empty input gives false.
 */
using System;

namespace AuthenticationServer.Extensions
{
    public static class LdapExtensions
    {
        public static bool IsLdap(this string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return false;
            }
            return source.Equals("Ldap");
        }
    }
}
