/*
 * String helpers for the identity model code, where a value counts as missing when it is null,
 * empty or whitespace. The slash helpers add or remove at most one trailing "/".
 * DebuggerStepThrough keeps the debugger from stepping into them.
 */
using System.Diagnostics;

namespace OAuthAgent.IdentityModel.Extensions
{
    internal static class InternalStringExtensions
    {
        [DebuggerStepThrough]
        public static bool IsMissing(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        [DebuggerStepThrough]
        public static bool IsPresent(this string value)
        {
            return !value.IsMissing();
        }

        [DebuggerStepThrough]
        public static string EnsureTrailingSlash(this string url)
        {
            if (!url.EndsWith("/"))
            {
                return url + "/";
            }

            return url;
        }

        [DebuggerStepThrough]
        public static string RemoveTrailingSlash(this string url)
        {
            // Null is returned as is, and only one slash is removed, so "a//" becomes "a/".
            if (url != null && url.EndsWith("/"))
            {
                url = url.Substring(0, url.Length - 1);
            }

            return url;
        }
    }
}
