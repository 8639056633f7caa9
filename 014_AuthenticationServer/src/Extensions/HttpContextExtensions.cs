using System.Linq;
using Microsoft.AspNetCore.Http;

namespace AuthenticationServer.Extensions
{
    public static class HttpContextExtensions
    {
        public static string GetClientIpAddress(this HttpContext httpContext)
        {
            if (httpContext == null)
                return "Unknown";

            // Try multiple headers in order of preference
            string clientIp = GetIpFromHeader(httpContext, "X-Forwarded-For") ??
                             GetIpFromHeader(httpContext, "CF-Connecting-IP") ?? // Cloudflare
                             GetIpFromHeader(httpContext, "X-Real-IP") ??
                             GetIpFromHeader(httpContext, "X-Client-IP");

            // Fallback to connection IP if no forwarded headers
            if (string.IsNullOrEmpty(clientIp))
            {
                var connectionIp = httpContext.Connection.RemoteIpAddress?.ToString();
                if (!string.IsNullOrEmpty(connectionIp))
                {
                    clientIp = connectionIp;
                }
            }

            return string.IsNullOrEmpty(clientIp) ? "Unknown" : clientIp;
        }

        private static string GetIpFromHeader(HttpContext httpContext, string headerName)
        {
            var headerValue = httpContext.Request.Headers[headerName].FirstOrDefault();

            if (string.IsNullOrEmpty(headerValue))
                return null;

            // X-Forwarded-For can contain multiple IPs separated by commas
            // The first IP is usually the original client IP
            if (headerName == "X-Forwarded-For")
            {
                var ips = headerValue.Split(',');
                // Return the first non-empty, non-local IP
                for (int i = 0; i < ips.Length; i++)
                {
                    var ip = ips[i].Trim();
                    if (!string.IsNullOrEmpty(ip) && !IsLocalOrPrivateIp(ip))
                    {
                        return ip;
                    }
                }
                // If none qualifies, return the first one
                var firstIp = ips[0].Trim();
                return string.IsNullOrEmpty(firstIp) ? null : firstIp;
            }

            var trimmedValue = headerValue.Trim();
            return string.IsNullOrEmpty(trimmedValue) ? null : trimmedValue;
        }

        private static bool IsLocalOrPrivateIp(string ipAddress)
        {
            if (string.IsNullOrEmpty(ipAddress))
                return true;

            // Check for localhost
            if (ipAddress == "127.0.0.1" || ipAddress == "::1" || ipAddress.StartsWith("127."))
                return true;

            return false;
        }
    }
}
