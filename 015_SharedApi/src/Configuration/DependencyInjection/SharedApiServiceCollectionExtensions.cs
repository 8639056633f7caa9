/*
 * Registers the services the shared API needs in one call: URL helper support, filtering, the
 * model factories and link service, an AutoMapper setup, and then the core shared services.
 * AddSharedApi adds these in sequence and returns the same collection so calls can be chained. The
 * optional callback gets the builder from AddShared only after everything else is registered, so
 * it can configure prediction services on top of these defaults.
 */
using Core.Api.Mvc;
using AutoMapper.Extensions.ExpressionMapping;
using Core.Filter.Configuration.DependencyInjection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Primitives;
using Shared.Api.Configuration;
using Shared.Api.Services;
using Shared.Api.ViewModels;
using Shared.Api.ViewModels.Systems;
using Shared.Configuration.DependencyInjection;
using System;
using System.Linq;

namespace Shared.Api.Configuration.DependencyInjection
{
    public static class SharedApiServiceCollectionExtensions
    {
        /// <summary>
        /// Registers services required by Shared.
        /// </summary>
        /// <param name="services">Service collection to register services into.</param>
        /// <param name="predictorAction">Action which configures prediction services.</param>
        /// <returns><see cref="IServiceCollection"/> that is registered with <paramref name="services"/> and was configured using <paramref name="predictorAction"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="services"/> is <c>null</c>.</exception>
        public static IServiceCollection AddSharedApi(
            this IServiceCollection services,
            Action<ISharedBuilder> predictorAction = null)
        {
            // The null check runs before any registration, so a failed call leaves the collection
            // untouched.
            if (services == null) { throw new ArgumentNullException(nameof(services)); }

            // add support to inject IUrlHelper
            services.TryAddSingleton<IActionContextAccessor, ActionContextAccessor>();
            // TryAdd keeps any accessor or factory the host registered earlier; both are needed by
            // the scoped IUrlHelper below.
            services.TryAddSingleton<IUrlHelperFactory, UrlHelperFactory>();

            // Each scope builds its IUrlHelper from the action context that is current when it is
            // first resolved.
            services.TryAddScoped(x =>
            {
                var actionContext = x.GetRequiredService<IActionContextAccessor>().ActionContext;
                return x.GetRequiredService<IUrlHelperFactory>().GetUrlHelper(actionContext!);
            });

            services.AddFiltering();

            services.AddScoped<IModelFactory, ModelFactory>();
            services.AddScoped<ISystemModelFactory, SystemModelFactory>();
            services.AddScoped<IWorkloadModelFactory, WorkloadModelFactory>();
            services.AddScoped<IForwardedHeadersLinkService, ForwardedHeadersLinkService>();

            // Add Automapper
            services.AddAutoMapper(configuration =>
            {
                // Null source collections and values map to null rather than empty, and additive
                // creation lets several profiles add to one type map.
                configuration.AllowNullCollections = true;
                configuration.AllowNullDestinationValues = true;
                configuration.AllowAdditiveTypeMapCreation = true;
                // Profiles are scanned only in assemblies already loaded whose full name has a
                // fixed prefix, and mapper services are transient.
                configuration.AddExpressionMapping();
            }, AppDomain.CurrentDomain.GetAssemblies().Where(x => x.FullName.StartsWith("MideNo")), ServiceLifetime.Transient);

            // AddShared runs even when no callback is given.
            ISharedBuilder builder = services.AddShared();
            if (predictorAction != null)
            {
                predictorAction.Invoke(builder);
            }

            return services;
        }
    }
}
