using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpOverrides;

namespace Shared.Api.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="HttpRequest" />.
    /// </summary>
    public static class HttpRequestExtensions
    {
        /// <summary>
        /// <para>
        /// This extension method determines if an <see cref="HttpRequest" /> has been forwarded.
        /// </para>
        /// </summary>
        /// <param name="request">
        /// An instance of an <see cref="HttpRequest" />.
        /// </param>
        /// <returns>
        /// Returns <c>true</c> if the request has been forwarded; otherwise, <c>false</c>.
        /// </returns>
        public static Boolean IsForwarded(this HttpRequest request)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Only the header's presence counts; an empty value still means forwarded.
            // ForwardedHeadersMiddleware adds X-Original-For when it applies X-Forwarded-For, so
            // this is true only after that middleware has run.
            return request.Headers.TryGetValue(ForwardedHeadersDefaults.XOriginalForHeaderName, out _);
        }
    }
}
