/*
 * Sets up dependency injection for the Hre API. AddHreApi first adds the shared API services. It
 * then configures AutoMapper using the loaded assemblies whose full name starts with "MideNo", and
 * registers URL-helper plumbing tied to the current action context. Next it registers the model
 * factory, and the Hre services come last.
 */
using AutoMapper.Extensions.ExpressionMapping;
using Hre.Api.ViewModels;
using Hre.Configuration.DependencyInjection;
using Shared.Api.Configuration.DependencyInjection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;
using System.Linq;

namespace Hre.Api.Configuration.DependencyInjection
{
    public static class HreApiServiceCollectionExtensions
    {
        public static IServiceCollection AddHreApi(this IServiceCollection services)
        {
            // Fails fast, so that a null collection never reaches the extension calls below.
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            services.AddSharedApi();

            //configure that nulls are allowed for collections.
            services.AddAutoMapper(configuration =>
                {
                    // Null source collections and values map to null rather than to empty
                    // defaults.
                    configuration.AllowNullCollections = true;
                    configuration.AllowNullDestinationValues = true;
                    // Lets the mapper translate LINQ expressions between mapped types, as well as
                    // objects.
                    configuration.AddExpressionMapping();
                },
                AppDomain.CurrentDomain.GetAssemblies()
                    .Where(x => x.FullName.StartsWith("MideNo")),
                ServiceLifetime.Transient // This is required for HalKit, mappers must not be singleton.
            );

            // TryAdd leaves any accessor that is already registered in place.
            services.TryAddSingleton<IActionContextAccessor, ActionContextAccessor>();
            
            services.AddSingleton<IUrlHelperFactory, UrlHelperFactory>();
            
            // Scoped, so each scope builds its helper from the action context that the accessor
            // holds when the helper is first resolved there.
            services.TryAddScoped<IUrlHelper>(x => {
                var actionContext = x.GetRequiredService<IActionContextAccessor>().ActionContext;
            
                var factory = x.GetRequiredService<IUrlHelperFactory>();
            
                return factory.GetUrlHelper(actionContext);
            });
            
            services.AddScoped<IModelFactory, ModelFactory>();

            services.AddHre();

            return services;
        }
    }
}
