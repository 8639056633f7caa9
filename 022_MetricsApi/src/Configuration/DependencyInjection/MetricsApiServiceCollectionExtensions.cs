/*
 * Registers the services the metrics API depends on: shared and message-queue infrastructure,
 * three scoped domain services, AutoMapper, URL-helper plumbing, filtering and the metrics model
 * factory. Domain and helper registrations use TryAdd variants, so a service type the host
 * registered earlier keeps its earlier registration. The optional callback runs last and receives
 * the builder returned by a second AddShared call.
 */
using System;
using System.Linq;
using AutoMapper.Extensions.ExpressionMapping;
using Core.Filter.Configuration.DependencyInjection;
using Metrics.Api.ViewModels;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using MqConnector.Configuration.DependencyInjection;
using Shared.Configuration.DependencyInjection;
using Metrics.Services;

namespace Metrics.Api.Configuration.DependencyInjection
{
    public static class MetricsApiServiceCollectionExtensions
    {
        public static IServiceCollection AddMetricsApi(this IServiceCollection services, Action<ISharedBuilder> metricsAction = null)
        {
            // Only the collection is checked; a null metricsAction is allowed and simply skipped
            // at the end.
            if (services == null)
                throw new ArgumentNullException(nameof (services));
            
            services.AddShared();
            services.AddMqConnector();
            
            // TryAddScoped adds nothing when the service type is already registered, so a host can
            // supply its own implementation by registering it before this call.
            services.TryAddScoped<IAnalyticService, AnalyticService>();
            services.TryAddScoped<IMetricService, MetricService>();
            services.TryAddScoped<IResourceService, ResourceService>();
            
            // Profiles are scanned only in assemblies already loaded into the AppDomain at this
            // moment whose full name starts with the given prefix; an assembly loaded later
            // contributes no maps.
            services.AddAutoMapper(
                (configuration =>
                {
                    configuration.AllowNullCollections = true;
                    configuration.AllowNullDestinationValues = true;
                    configuration.AddExpressionMapping();
                }),
                AppDomain.CurrentDomain.GetAssemblies().Where(x => x.FullName.StartsWith("MideNo")),
                ServiceLifetime.Transient
            );
            
            services.TryAddSingleton<IActionContextAccessor, ActionContextAccessor>();
            services.TryAddSingleton<IUrlHelperFactory, UrlHelperFactory>();
            
            // Built per scope from the two singletons above, using the action context the accessor
            // holds when the helper is first resolved in that scope.
            services.TryAddScoped<IUrlHelper>(x =>
            {
                var actionContext = x.GetRequiredService<IActionContextAccessor>().ActionContext;
                var urlHelperFactory = x.GetRequiredService<IUrlHelperFactory>();

                return urlHelperFactory.GetUrlHelper(actionContext);
            });
            
            services.AddFiltering();

            services.TryAddScoped<IModelFactory, ModelFactory>();

            // This second AddShared call supplies the builder passed to metricsAction, after every
            // other registration here has been made.
            ISharedBuilder sharedBuilder = services.AddShared();
            metricsAction?.Invoke(sharedBuilder);

            return services;
        }
    }
}
