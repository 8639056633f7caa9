/*
 * Registers forwarded-header settings from a configuration section in two forms. The application's
 * ForwardedHeadersOptions is bound to the section through the options system and exposed as a
 * scoped service read from IOptionsSnapshot, so each scope sees the configuration current for it.
 * The framework's ForwardedHeadersOptions are filled from a copy bound once at registration, with
 * address strings turned into IPAddress and IPNetwork values.
 */
using Microsoft.AspNetCore.HttpOverrides;

using System;
using System.Net;

namespace Core.Api.Security
{
    public static class ForwardedHeadersOptionsExtensions
    {
        public static Microsoft.Extensions.DependencyInjection.IServiceCollection ConfigureForwardedHeaders(this Microsoft.Extensions.DependencyInjection.IServiceCollection source, Microsoft.Extensions.Configuration.IConfigurationSection configSection)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (configSection == null)
            {
                return source;
            }

            Microsoft.Extensions.DependencyInjection.OptionsConfigurationServiceCollectionExtensions.Configure<ForwardedHeadersOptions>(source, configSection);

            var options = new ForwardedHeadersOptions();
            // This copy is captured by the lambda below, so the framework options use the values
            // as they were at registration.
            Microsoft.Extensions.Configuration.ConfigurationBinder.Bind(configSection, options);

            Microsoft.Extensions.DependencyInjection.OptionsServiceCollectionExtensions.Configure<Microsoft.AspNetCore.Builder.ForwardedHeadersOptions>(
                source,
                opts =>
                {
                    // Configured entries are added to what the framework list already holds. A
                    // Prefix of "*" clears the list, including entries added earlier in this loop,
                    // and ends the loop, so entries after it are ignored; for example ["*"] leaves
                    // no known networks.
                    foreach (IpNetworkOptions network in options.KnownNetworks)
                    {
                        if (network.Prefix == "*")
                        {
                            opts.KnownNetworks.Clear();
                            break;
                        }
                        // IPAddress.Parse throws on a malformed prefix, and this shows when the
                        // framework options are first built.
                        opts.KnownNetworks.Add(new Microsoft.AspNetCore.HttpOverrides.IPNetwork(IPAddress.Parse(network.Prefix), network.PrefixLength));
                    }
                    foreach (string proxy in options.KnownProxies)
                    {
                        if (proxy == "*")
                        {
                            opts.KnownProxies.Clear();
                            break;
                        }
                        // Same rule as for networks: "*" empties the proxy list and stops the
                        // loop, and an address that cannot be parsed throws.
                        opts.KnownProxies.Add(IPAddress.Parse(proxy));
                    }
                    foreach (string host in options.AllowedHosts)
                    {
                        opts.AllowedHosts.Add(host);
                    }
                    // Only these values are copied; Enabled, UseXForwardedPath and
                    // RequireHeaderSymmetry are not set on the framework options here.
                    opts.ForwardedHeaders = options.ForwardedHeaders;
                    opts.ForwardLimit = options.ForwardLimit;
                    opts.ForwardedForHeaderName = options.ForwardedForHeaderName;
                    opts.ForwardedHostHeaderName = options.ForwardedHostHeaderName;
                    opts.ForwardedProtoHeaderName = options.ForwardedProtoHeaderName;
                    opts.OriginalForHeaderName = options.OriginalForHeaderName;
                    opts.OriginalHostHeaderName = options.OriginalHostHeaderName;
                    opts.OriginalProtoHeaderName = options.OriginalProtoHeaderName;
                });

            // Scoped, so each scope gets the snapshot value current for that scope.
            Microsoft.Extensions.DependencyInjection.ServiceCollectionServiceExtensions.AddScoped<ForwardedHeadersOptions>(
                source,
                resolver => Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<Microsoft.Extensions.Options.IOptionsSnapshot<ForwardedHeadersOptions>>(resolver).Value);

            return source;
        }
    }
}
