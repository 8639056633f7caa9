/*
 * Binds the host filtering options from HttpServer:AllowedHosts when that section exists, and
 * leaves the framework defaults in place when it does not.
 */
using System;
using Microsoft.AspNetCore.HostFiltering;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Core.Api.Extensions
{
    public static class HostFilteringOptionsExtensions
    {
        public static IWebHostBuilder ConfigureAllowedHosts(this IWebHostBuilder source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            // The delegate runs when the host builds its services, so the section is looked up in
            // the final application configuration rather than when this method is called.
            source.ConfigureServices((context, services) =>
            {
                var section = context.Configuration.GetSection("HttpServer:AllowedHosts");
                if (section.Exists())
                {
                    services.Configure<HostFilteringOptions>(section);
                }
            });

            return source;
        }
    }
}
