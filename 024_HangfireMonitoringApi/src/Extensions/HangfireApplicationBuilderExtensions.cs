/*
 * Provides two switches on an MVC builder for the controllers in this assembly. DisableHangfireApi
 * removes the assembly from MVC's application parts so its controllers are not discovered.
 * ConfigureHangfireApi adds the assembly and attaches a route convention limited to the
 * Hangfire.Monitoring.Api.Controllers namespace. Both register the monitoring services, so code
 * that injects them works either way.
 */
using System;
using System.Linq;
using System.Reflection;
using Core.Api.Mvc;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.Extensions.DependencyInjection;

namespace Hangfire.Monitoring.Api.Extensions
{
    public static class HangfireApplicationBuilderExtensions
    {
        public static IMvcBuilder DisableHangfireApi(this IMvcBuilder builder)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            builder.ConfigureApplicationPartManager(p =>
            {
                // Parts are matched by the assembly's simple name; if the part was never added,
                // nothing is removed.
                var remove = p.ApplicationParts.FirstOrDefault(part => part.Name == typeof(HangfireApiServiceCollectionExtensions).Assembly.GetName().Name);
                if (remove != null)
                {
                    p.ApplicationParts.Remove(remove);
                }
            });
            builder.Services.AddHangfireMonitoringServices();
            return builder;
        }

        public static IMvcBuilder ConfigureHangfireApi(this IMvcBuilder builder, string routeTemplate = "api/hangfire")
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            // Adds this assembly as an application part so MVC scans it for controllers.
            builder.AddApplicationPart(Assembly.Load(new AssemblyName(typeof(HangfireApiServiceCollectionExtensions).Assembly.GetName().Name)))
                .AddMvcOptions(options =>
                {
                    // Inserting at index 0 places this convention ahead of any conventions already
                    // registered. The filter restricts it to controllers in this API's Controllers
                    // namespace.
                    options.Conventions.Insert(0, new RoutePrefixConvention(
                            new RouteAttribute(routeTemplate),
                            (model) => model.ControllerType.Namespace == "Hangfire.Monitoring.Api.Controllers"
                        )
                    );
                });
            builder.Services.AddHangfireMonitoringServices();
            return builder;
        }
    }
}
