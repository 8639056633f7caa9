using System;
using System.ComponentModel.Design;

#pragma warning disable IDE0059 // Unnecessary assignment of a value

namespace Shared.Api.Services
{
    /// <summary>
    /// AddSharedApi registers this as scoped with ForwardedHeadersLinkService, so each request gets
    /// its own instance.
    /// </summary>
    public interface IForwardedHeadersLinkService
    {
        /// <summary>
        /// Creates a link to an analytic service which is being forwarded
        /// </summary>
        /// <param name="originalLink">original launcher link to an analytic service, ex: http://localhost:9906/swagger-ui-test/#/default/get_api_Api_Systems</param>
        /// <returns>link to an analytic service which is being forwarded</returns>
        string CreateLinkForAnalyticService(Uri originalLink);
    }
}
