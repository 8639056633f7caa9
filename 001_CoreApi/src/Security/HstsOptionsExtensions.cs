/*
 * Binds HSTS settings from a configuration section and registers them as options and as a scoped
 * service. When the bound settings are enabled, it also registers ASP.NET Core HSTS, and the
 * second method copies the values into the framework's options.
 */
using Microsoft.AspNetCore.HttpsPolicy;

using System;

namespace Core.Api.Security
{
    public static class HstsOptionsExtensions
    {
        public static Microsoft.Extensions.DependencyInjection.IServiceCollection ConfigureHsts(this Microsoft.Extensions.DependencyInjection.IServiceCollection source, Microsoft.Extensions.Configuration.IConfigurationSection configSection)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            // A missing section is not an error: nothing is registered and the collection comes
            // back unchanged.
            if (configSection == null)
            {
                return source;
            }

            Microsoft.Extensions.DependencyInjection.OptionsConfigurationServiceCollectionExtensions.Configure<HstsOptions>(source, configSection);
            // Resolving through IOptionsSnapshot gives each scope the values bound when that scope
            // was created.
            Microsoft.Extensions.DependencyInjection.ServiceCollectionServiceExtensions.AddScoped<HstsOptions>(
                source,
                resolver => Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<Microsoft.Extensions.Options.IOptionsSnapshot<HstsOptions>>(resolver).Value);

            // This separate bind at registration decides once whether AddHsts runs; later
            // configuration changes to Enabled do not add or remove it.
            var hstsOptions = new HstsOptions();
            Microsoft.Extensions.Configuration.ConfigurationBinder.Bind(configSection, hstsOptions);

            if (hstsOptions.Enabled)
            {
                Microsoft.AspNetCore.Builder.HstsServicesExtensions.AddHsts(source, options =>
                {
                    hstsOptions.ConfigureHsts(options);
                });
            }

            return source;
        }

        public static void ConfigureHsts(this HstsOptions source, Microsoft.AspNetCore.HttpsPolicy.HstsOptions options)
        {
            options.MaxAge = source.MaxAge;
            // Hosts are appended, so any entries already in the framework's list remain.
            foreach (string host in source.ExcludedHosts)
            {
                options.ExcludedHosts.Add(host);
            }
            options.IncludeSubDomains = source.IncludeSubDomains;
            options.Preload = source.Preload;
        }
    }
}
