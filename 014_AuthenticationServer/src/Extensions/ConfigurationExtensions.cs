/*
 * Decides whether the host serves HTTPS from the endpoint configuration returned by GetEndpoints.
 */
using Core.Api.Extensions;
using Microsoft.Extensions.Configuration;
using System.Linq;

namespace AuthenticationServer.Extensions
{
    public static class ConfigurationExtensions
    {
        public static bool IsHttps(this IConfiguration source)
        {
            // A missing configuration counts as HTTPS.
            if (source == null)
                return true;

            var endpoints = source.GetEndpoints();
            // One HTTPS endpoint among any number of others is enough.
            if (endpoints.Values.Any(x => x.IsHttps()))
                return true;

            return false;
        }
    }
}
