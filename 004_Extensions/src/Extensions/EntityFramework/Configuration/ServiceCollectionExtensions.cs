/*
 * Registers ConnectionStringsOptions by handing the configuration's ConnectionStrings section to
 * ConfigureSecure. A null service collection returns null instead of throwing, and a null
 * configuration throws ArgumentNullException. The same collection is returned for chaining.
 */
using System;
using Extensions.Cryptography.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Extensions.EntityFramework.Configuration
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddConnectionStrings(this IServiceCollection source, IConfiguration config)
        {
            if (source is null)
            {
                return null!;
            }

            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            source.ConfigureSecure<ConnectionStringsOptions>(config.GetSection("ConnectionStrings"));
            return source;
        }
    }
}
