using System;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpOverrides;

namespace Core.Api.Extensions
{
    public static class HttpRequestExtensions
    {
        /// <summary>
        /// This is a mutable static field, so changing it affects every request.
        /// </summary>
        public static string XForwardedPathHeaderName = "X-Forwarded-Path";

        public static bool IsForwarded(this HttpRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // The forwarded-headers middleware adds X-Original-For when it applies
            // X-Forwarded-For. Forwarded values are read only after that middleware has run.
            return request.Headers.TryGetValue(ForwardedHeadersDefaults.XOriginalForHeaderName, out _);
        }

        /// <summary>
        /// The forwarded-headers middleware has already put the host that a trusted proxy forwarded
        /// into request.Host; an X-Forwarded-Host header still on the request was not applied, and
        /// X-Original-For can be sent by anyone, so neither is read here.
        /// </summary>
        public static string ForwardedHost(this HttpRequest request)
        {
            return request.Host.ToUriComponent();
        }

        /// <summary>
        /// The X-Forwarded-Path middleware has already put the forwarded path base into
        /// request.PathBase.
        /// </summary>
        public static string ForwardedPathBase(this HttpRequest request)
        {
            return request.PathBase.ToUriComponent();
        }

#nullable enable
        public static string? Origin(this HttpRequest request)
        {
            if (!request.Headers.TryGetValue("Origin", out var headers))
                return null;

            // Only the first Origin value is returned. Null means the header is absent.
            return headers.First();
        }
#nullable disable
    }
}
