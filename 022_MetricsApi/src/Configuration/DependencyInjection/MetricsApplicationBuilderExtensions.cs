/*
 * Plugs the metrics API into an MVC builder: it adds the API assembly, loaded by name, as an
 * application part, prefixes the routes of its controllers, registers the metrics services and
 * adds HAL JSON formatters.
 */
using System;
using System.Reflection;
using Core.Api.Mvc;
using Metrics.Api.Configuration.DependencyInjection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Metrics.Api.Configuration.DependencyInjection
{
    public static class MetricsApplicationBuilderExtensions
    {
        public static IMvcBuilder ConfigureMetricsApi(this IMvcBuilder builder, string routeTemplate = "/api/metrics")
        {
            if (builder == null)
                throw new ArgumentNullException(nameof (builder));
            builder.AddApplicationPart(Assembly.Load(new AssemblyName("MideNo.Metrics.Api")));
            // Inserted at index 0 so it runs before conventions already in the list; only
            // controllers whose namespace equals exactly "Metrics.Api.Controllers" receive the
            // prefix.
            builder.AddMvcOptions((Action<MvcOptions>) (options => options.Conventions.Insert(0, (IApplicationModelConvention) new RoutePrefixConvention((IRouteTemplateProvider) new RouteAttribute(routeTemplate), (model => model.ControllerType.Namespace == "Metrics.Api.Controllers")))));
            // No callback is passed, so no extra shared configuration is applied on this path.
            MetricsApiServiceCollectionExtensions.AddMetricsApi(builder.Services);
            builder.AddHalJsonFormatters();
            return builder;
        }
    }
}
