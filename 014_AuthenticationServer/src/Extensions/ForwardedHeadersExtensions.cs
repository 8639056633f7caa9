/*
 * Registers ForwardedHeadersOptions so that the forwarded-headers middleware, when it is in the
 * pipeline, takes the client address, host and scheme from X-Forwarded-* headers.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.Extensions.DependencyInjection;

namespace AuthenticationServer.Extensions
{
    public static class ForwardedHeadersExtensions
    {
        public static IServiceCollection ConfigureForwardedHeaders(this IServiceCollection services)
        {
            return services.Configure<ForwardedHeadersOptions>(options =>
            {
                options.ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedHost | ForwardedHeaders.XForwardedProto;
                // Clearing both lists removes the default loopback-only restriction, so the
                // headers are honoured from any sending address.
                options.KnownNetworks.Clear();
                options.KnownProxies.Clear();
                options.ForwardedForHeaderName = "X-Forwarded-For";
                options.ForwardedProtoHeaderName = "X-Forwarded-Proto";
                options.ForwardedHostHeaderName = "X-Forwarded-Host";
                // Up to ten entries per header are processed instead of the default single entry.
                options.ForwardLimit = 10;
            });
        }
    }
}
