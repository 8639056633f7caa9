/*
 * Adds browser security headers to responses that render views. They cover content-type sniffing,
 * framing, a content security policy sent under both the standard and the legacy header name, and
 * a referrer policy. Each header is added only when the response does not already carry it, so
 * values set earlier in the pipeline are kept. The policy gains upgrade-insecure-requests when the
 * configuration reports HTTPS.
 */
using AuthenticationServer.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Configuration;
using System;

namespace AuthenticationServer.Filters
{
    public class SecurityHeadersAttribute : ActionFilterAttribute
    {
        private readonly IConfiguration _configuration;

        public SecurityHeadersAttribute(IConfiguration configuration)
        {
            this._configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public override void OnResultExecuting(ResultExecutingContext context)
        {
            var result = context.Result;
            // Only view results get headers; JSON, redirects and other results pass through
            // unchanged.
            if (result is ViewResult)
            {
                if (!context.HttpContext.Response.Headers.ContainsKey("X-Content-Type-Options"))
                {
                    context.HttpContext.Response.Headers.Append("X-Content-Type-Options", "nosniff");
                }
                if (!context.HttpContext.Response.Headers.ContainsKey("X-Frame-Options"))
                {
                    context.HttpContext.Response.Headers.Append("X-Frame-Options", "SAMEORIGIN");
                }

                // frame-ancestors 'none' blocks all framing, which is stricter than the SAMEORIGIN
                // frame header above. The sandbox directive leaves forms, same-origin access and
                // scripts allowed.
                string csp = "default-src 'self'; object-src 'none'; frame-ancestors 'none'; sandbox allow-forms allow-same-origin allow-scripts; base-uri 'self';";

                if (this._configuration.IsHttps())
                {
                    // No separator is added because the base policy already ends with a semicolon.
                    csp += "upgrade-insecure-requests;";
                }

                if (!context.HttpContext.Response.Headers.ContainsKey("Content-Security-Policy"))
                {
                    context.HttpContext.Response.Headers.Append("Content-Security-Policy", csp);
                }

                // also an obsolete header for Internet Explorer 10/11
                if (!context.HttpContext.Response.Headers.ContainsKey("X-Content-Security-Policy"))
                {
                    // The legacy header gets the same policy string but is checked on its own, so
                    // either header can already exist without blocking the other.
                    context.HttpContext.Response.Headers.Append("X-Content-Security-Policy", csp);
                }

                // occasionally relaxed if server does not properly handle redirects to remote servers (ex. IdentityServer)
                string referrer_policy = "no-referrer";
                // no-referrer tells the browser to send no Referer header from these pages,
                // including when they redirect to other servers.
                if (!context.HttpContext.Response.Headers.ContainsKey("Referrer-Policy"))
                {
                    context.HttpContext.Response.Headers.Append("Referrer-Policy", referrer_policy);
                }
            }
        }
    }
}
