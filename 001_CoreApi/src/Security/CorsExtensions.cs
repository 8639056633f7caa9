/*
 * Turns a configuration section into CORS services by binding it to the application's CorsOptions
 * and applying that to the framework's CORS options, as the default policy or as a named policy.
 * Each ConfigureCors overload hands off to the next: the service-collection overload calls the
 * framework-options overload, which adds a policy whose builder is filled by the CorsPolicyBuilder
 * overload. A null options object gives a policy that allows any origin, method and header. Inside
 * this namespace, unqualified CorsOptions is the application's own type, and the framework type is
 * written out in full.
 */
using Microsoft.AspNetCore.Cors.Infrastructure;

using System;
using System.Linq;

namespace Core.Api.Security
{
    public static class CorsExtensions
    {
        public static Microsoft.Extensions.DependencyInjection.IServiceCollection ConfigureCors(this Microsoft.Extensions.DependencyInjection.IServiceCollection source, Microsoft.Extensions.Configuration.IConfigurationSection configSection)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (configSection == null)
            {
                // A null section leaves the services untouched, so CORS is not registered here at
                // all.
                return source;
            }

            var corsOptions = new CorsOptions();
            // Binding happens once, at registration, so later changes to the section are not seen
            // by the policy.
            Microsoft.Extensions.Configuration.ConfigurationBinder.Bind(configSection, corsOptions);

            Microsoft.Extensions.DependencyInjection.CorsServiceCollectionExtensions.AddCors(
                source,
                opts =>
                {
                    opts.ConfigureCors(corsOptions);
                });

            return source;
        }

        public static void ConfigureCors(this Microsoft.AspNetCore.Cors.Infrastructure.CorsOptions source, string policyName, CorsOptions options)
        {
            // A null or empty policy name falls back to the default policy.
            if (string.IsNullOrEmpty(policyName))
            {
                source.ConfigureCors(options);
                return;
            }

            if (options == null)
            {
                source.AddPolicy(
                    policyName,
                    builder =>
                    {
                        builder.AllowAnyOrigin()
                            .AllowAnyMethod()
                            .AllowAnyHeader();
                    });
                return;
            }

            source.AddPolicy(
                policyName,
                builder =>
                {
                    builder.ConfigureCors(options);
                });
        }

        public static void ConfigureCors(this Microsoft.AspNetCore.Cors.Infrastructure.CorsOptions source, CorsOptions options)
        {
            // A null target is ignored rather than rejected, unlike in the service-collection
            // overload.
            if (source == null)
            {
                return;
            }

            if (options == null)
            {
                source.AddDefaultPolicy(
                    builder =>
                    {
                        builder.AllowAnyOrigin()
                            .AllowAnyMethod()
                            .AllowAnyHeader();
                    });
                return;
            }

            source.AddDefaultPolicy(
                builder =>
                {
                    builder.ConfigureCors(options);
                });
        }

        public static void ConfigureCors(this CorsPolicyBuilder source, CorsOptions options)
        {
            if (source == null)
            {
                return;
            }

            // Origins, methods and headers each follow the same rule. The allow-any flag wins. The
            // list is used only when that flag is false and the list has entries. With neither,
            // the policy sets nothing for that part. With the CorsOptions defaults, an empty
            // section allows any origin and any method but no headers.
            if (options.AllowAnyOrigin)
            {
                source.AllowAnyOrigin();
            }
            else if (options.AllowedOrigins != null && options.AllowedOrigins.Any())
            {
                source.WithOrigins(options.AllowedOrigins.ToArray());

                // Wildcard subdomains apply only to the listed origins, letting an entry with a
                // star subdomain match any subdomain of that host.
                if (options.AllowWildcardSubdomain)
                {
                    source.SetIsOriginAllowedToAllowWildcardSubdomains();
                }
            }

            if (options.AllowAnyMethod)
            {
                source.AllowAnyMethod();
            }
            else if (options.AllowedMethods != null && options.AllowedMethods.Any())
            {
                source.WithMethods(options.AllowedMethods.ToArray());
            }

            if (options.AllowAnyHeader)
            {
                source.AllowAnyHeader();
            }
            else if (options.AllowedHeaders != null && options.AllowedHeaders.Any())
            {
                source.WithHeaders(options.AllowedHeaders.ToArray());
            }

            if (options.ExposedHeaders != null && options.ExposedHeaders.Any())
            {
                source.WithExposedHeaders(options.ExposedHeaders.ToArray());
            }

            if (options.AllowCredentials)
            {
                source.AllowCredentials();
            }

            // Left unset, no preflight max age is added to the policy.
            if (options.PreflightMaxAge.HasValue)
            {
                source.SetPreflightMaxAge(options.PreflightMaxAge.Value);
            }
        }
    }
}
