/*
 * Middleware that sets the request PathBase from a forwarded-path header before the rest of the
 * pipeline runs. Code further down that builds links from PathBase then sees the prefix the proxy
 * stripped. The extension method adds it to the pipeline, and it must be registered before
 * anything that reads PathBase.
 */
using System.Linq;
using System.Threading.Tasks;
using Core.Api.Extensions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Core.Api.Middleware
{
    public class XForwardedPathMiddleware
    {
        private readonly RequestDelegate _next;

        public XForwardedPathMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // Only the first header value is used; a missing or empty header leaves PathBase as it
            // was.
            string xForwardedPathHeader = context.Request.Headers[HttpRequestExtensions.XForwardedPathHeaderName].FirstOrDefault();
            if (!string.IsNullOrEmpty(xForwardedPathHeader))
            {
                context.Request.PathBase = xForwardedPathHeader;
            }
            await _next(context);
        }
    }

    public static class XForwardedPathMiddlewareExtensions
    {
        public static IApplicationBuilder UseXForwardedPath(this IApplicationBuilder builder)
        {
            if (builder == null)
                throw new System.ArgumentNullException(nameof(builder));

            return builder.UseMiddleware<XForwardedPathMiddleware>();
        }
    }
}
