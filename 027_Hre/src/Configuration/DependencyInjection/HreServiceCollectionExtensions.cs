/*
 * Registers the Hre services for dependency injection. It adds the MqConnector registrations
 * first, then scoped analytic, configuration and Hre services, and returns the same collection for
 * chaining.
 */
using System;
using Hre.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using MqConnector.Configuration.DependencyInjection;

namespace Hre.Configuration.DependencyInjection
{
    public static class HreServiceCollectionExtensions
    {
        public static IServiceCollection AddHre(this IServiceCollection services)
        {
            if (services == null)
                throw new ArgumentNullException(nameof(services));

            services.AddMqConnector();

            // TryAddScoped skips an interface that is already registered, so an earlier
            // registration of any of these three wins.
            services.TryAddScoped<IAnalyticService, AnalyticService>();
            services.TryAddScoped<IConfigurationService, ConfigurationService>();
            services.TryAddScoped<IHreService, HreService>();

            return services;
        }
    }
}
