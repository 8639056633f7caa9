/*
 * Plugs the Hre API into an MVC builder. It loads the controller assembly and prefixes the routes
 * of its controllers. It also puts comma-separated model binding first, then registers the API's
 * services.
 */
using Core.Api.Mvc;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Reflection;
using Shared.Api.Configuration.DependencyInjection;

namespace Hre.Api.Configuration.DependencyInjection
{
    public static class HreApplicationBuilderExtensions
    {
        public static IMvcBuilder ConfigureHreApi(this IMvcBuilder builder, 
            string routeTemplate = "/api/hre")
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // Loads the assembly by name so that MVC discovers the controllers in it.
            builder.AddApplicationPart(Assembly.Load("MideNo.Hre.Api"));

            builder.AddMvcOptions(options =>
            {
                // Inserted at index 0 so this convention comes first. Only controllers in
                // namespace "Hre.Api.Controllers" get the prefix, which is "/api/hre" unless the
                // caller gives another.
                options.Conventions.Insert(0,
                    new RoutePrefixConvention(new RouteAttribute(routeTemplate),
                        model => model.ControllerType.Namespace == "Hre.Api.Controllers"));
            });

            // Placed first so this provider is asked before the built-in binder providers.
            builder.AddMvcOptions(options => { options.ModelBinderProviders.Insert(0, new CommaSeparatedModelBinderProvider()); });

            builder.Services.AddHreApi();

            return builder;
        }
    }
}
