using Core.Api.Mvc;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Reflection;

namespace Shared.Api.Configuration.DependencyInjection
{
    public static class SharedApplicationBuilderExtensions
    {
        /// <summary>
        /// Registers the Shared API part and configures the route prefix
        /// </summary>
        /// <param name="builder">MVC builder to register services into.</param>
        /// <param name="routeTemplate">Route template to prefix to all API paths.</param>
        public static IMvcBuilder ConfigureSharedApi(
            this IMvcBuilder builder,
            string routeTemplate = "/api")
        {
            if (builder == null) { throw new ArgumentNullException(nameof(builder)); }

            // The assembly is loaded by name, so startup throws if it cannot be found.
            builder
                .AddApplicationPart(Assembly.Load(new AssemblyName("MideNo.Shared.Api")))
                .AddMvcOptions(options =>
                {
                    // Inserting at index 0 puts this convention ahead of those already added. Only
                    // controllers whose namespace is exactly Shared.Api.Controllers are matched,
                    // and sub-namespaces are not.
                    options.Conventions.Insert(0, new RoutePrefixConvention(new RouteAttribute(routeTemplate), model => model.ControllerType.Namespace == "Shared.Api.Controllers"));
                })
                .AddHalJsonFormatters();

            return builder;
        }
    }
}
