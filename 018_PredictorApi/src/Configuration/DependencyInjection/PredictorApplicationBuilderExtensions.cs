/*
 * Sets up MVC for the Predictor API. It adds the controllers' assembly as an application part and
 * prefixes the routes of controllers in the Predictor.Api.Controllers namespace with a route
 * template. It then registers the API services through AddPredictorApi, adds HAL JSON formatters,
 * and configures AutoMapper with profiles scanned from loaded assemblies.
 */
using System;
using System.Linq;
using System.Reflection;
using AutoMapper.Extensions.ExpressionMapping;
using Core.Api.Mvc;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;
using Predictor.Configuration.DependencyInjection;

namespace Predictor.Api.Configuration.DependencyInjection
{
    public static class PredictorApplicationBuilderExtensions
    {
        public static IMvcBuilder ConfigurePredictorApi(
            this IMvcBuilder builder, 
            Action<IPredictorBuilder> predictorAction = null, 
            string routeTemplate = "/api/plans")
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));

            builder.AddApplicationPart(Assembly.Load(new AssemblyName("MideNo.Predictor.Api")));

            // Inserted at index 0 so this convention comes first in the list, ahead of any added
            // earlier. Only controllers whose namespace is exactly Predictor.Api.Controllers
            // match; controllers in sub-namespaces are left unprefixed.
            builder.AddMvcOptions(options => options.Conventions
                .Insert(0, new RoutePrefixConvention(new RouteAttribute(routeTemplate),
                        model => model.ControllerType.Namespace == "Predictor.Api.Controllers")));

            builder.Services.AddPredictorApi(predictorAction);

            builder.AddHalJsonFormatters();

            // Profiles are scanned only from assemblies already loaded into the current AppDomain
            // whose full name starts with the given prefix. An assembly that is not yet loaded at
            // this point is not scanned.
            builder.Services.AddAutoMapper(configuration =>
                {
                    // With both flags set, null source collections and null source values map to
                    // null rather than to empty or newly created destinations.
                    configuration.AllowNullCollections = true;
                    configuration.AllowNullDestinationValues = true;
                    
                    configuration.AddExpressionMapping();
                },
                AppDomain.CurrentDomain.GetAssemblies().Where(x => x.FullName.StartsWith("MideNo")));

            return builder;
        }
    }
}
