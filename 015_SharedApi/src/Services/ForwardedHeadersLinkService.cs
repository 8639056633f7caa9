using System;
using Microsoft.AspNetCore.Mvc;
using Shared.Api.Extensions;

namespace Shared.Api.Services
{
    /// <summary>
    /// <para>
    /// This class represents a service that can generate ASP.NET Core MVC links.
    /// </para>
    /// </summary>
    public class ForwardedHeadersLinkService : IForwardedHeadersLinkService
    {
        private readonly IUrlHelper _urlHelper;

        /// <summary>
        /// Initializes an instance of the <see cref="ForwardedHeadersLinkService" />
        /// class.
        /// </summary>
        /// <param name="urlHelper">
        /// An instance of an <see cref="IUrlHelper" />.
        /// </param>
        public ForwardedHeadersLinkService(IUrlHelper urlHelper)
        {
            _urlHelper = urlHelper ?? throw new ArgumentNullException(nameof(urlHelper));
        }

        /// <summary>
        /// <para>
        /// This method creates an absolute URL to an analytic service given the original URL to the service.
        /// </para>
        /// <para>
        /// The URL you provide may contain the forwarded headers. This is often the case when a service has
        /// been proxied and you are generating server-side links. The scheme, host, and port may potentially
        /// not be the correct value when operating behind a proxy.
        /// </para>
        /// <para>
        /// This method also replaces the authority component of the URL with the correct value.
        /// </para>
        /// </summary>
        /// <param name="originalLink">
        /// An instance of a <c>Uri</c> that represents the original link to the service.
        /// </param>
        /// <returns>
        /// Returns a <c>string</c> that represents the service's URL.
        /// </returns>
        public string CreateLinkForAnalyticService(Uri originalLink)
        {
            // A null link yields null rather than an exception.
            string result = null;
            if (originalLink is not null)
            {
                // Links are rewritten only when the request carries X-Original-For; otherwise the
                // stored link is returned as is.
                if (_urlHelper.ActionContext.HttpContext.Request.IsForwarded())
                {
                    // Host.ToUriComponent keeps an explicit port. Without one, UriBuilder uses the
                    // scheme default, for example 443 for https, and the rebuilt Uri then omits
                    // it.
                    UriBuilder currentRequest = new UriBuilder(_urlHelper.ActionContext.HttpContext.Request.Scheme + "://" + _urlHelper.ActionContext.HttpContext.Request.Host.ToUriComponent());
                    // Path, query and fragment of the original link are kept; only scheme, host
                    // and port come from the current request.
                    UriBuilder serviceRequest = new UriBuilder(originalLink)
                    {
                        //Replace the authority component...
                        Scheme = currentRequest.Scheme,
                        Host = currentRequest.Host,
                        Port = currentRequest.Port
                    };
                    result = serviceRequest.Uri.ToString();
                }
                else
                {
                    result = originalLink.ToString();
                }
            }
            return result;
        }
    }
}
