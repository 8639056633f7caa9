/*
 * Recognises OAuth redirect responses and error responses in URL strings by parsing their query
 * through UrlData. A URL counts as an OAuth response only when both the state and code parameters
 * are present. The out parameter returns the parsed data for reuse. A non-blank relative or
 * malformed URL makes the UrlData constructor throw.
 */
using System.Linq;

namespace OAuthAgent.Extensions
{
    public static class UriExtensions
    {
        public static bool IsOauthResponse(this string source, out UrlData? data)
        {
            if (string.IsNullOrWhiteSpace(source))
            {
                data = null;
                return false;
            }

            data = new UrlData(source);
            return IsOauthResponse(data);
        }

        public static bool IsOauthResponse(this UrlData source)
        {
            if (source == null)
            {
                return false;
            }

            return source.ContainsQuery("state") && source.ContainsQuery("code");
        }

        /// <summary>
        /// A blank source gives false, and when error is repeated only its first value is returned.
        /// </summary>
        public static bool IsError(this string source, out string? error)
        {
            var uriData = !string.IsNullOrWhiteSpace(source) ? new UrlData(source) : null;
            if (uriData != null && uriData.TryGetValue("error", out var value))
            {
                error = value.FirstOrDefault();
                return true;
            }

            error = null;
            return false;
        }
    }
}
