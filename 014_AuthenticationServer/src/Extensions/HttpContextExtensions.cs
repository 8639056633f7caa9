using Microsoft.AspNetCore.Http;

namespace AuthenticationServer.Extensions
{
    public static class HttpContextExtensions
    {
        public static string GetClientIpAddress(this HttpContext httpContext)
        {
            if (httpContext == null)
                return "Unknown";

            // The forwarded-headers middleware has already put the address that a trusted proxy
            // forwarded into the connection; forwarding headers that the client sends itself are not
            // read.
            string clientIp = httpContext.Connection.RemoteIpAddress?.ToString();

            return string.IsNullOrEmpty(clientIp) ? "Unknown" : clientIp;
        }
    }
}
