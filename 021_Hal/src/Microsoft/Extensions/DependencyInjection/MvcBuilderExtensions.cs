using Hal.Internal;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    ///     Extension methods for MVC's <see cref="IMvcBuilder" />.
    /// </summary>
    public static class MvcBuilderExtensions
    {
        /// <summary>
        ///     Adds HAL+JSON specific formatters to MVC.
        /// </summary>
        /// <remarks>
        ///     Specifically, it adds a special output formatter that supports the
        ///     <c>application/hal+json</c> content type.
        /// </remarks>
        /// <param name="builder">The <see cref="IMvcBuilder" />.</param>
        /// <returns>The <see cref="IMvcBuilder" />.</returns>
        public static IMvcBuilder AddHalJsonFormatters(this IMvcBuilder builder)
        {
            if (builder == null) throw new System.ArgumentNullException(nameof(builder));

            AddJsonFormatterServices(builder.Services);

            return builder;
        }

        /// <summary>
        /// Shared by the public extension. The formatter is added through an options setup, so it
        /// is built from the app's Newtonsoft settings when MvcOptions are created.
        /// </summary>
        internal static void AddJsonFormatterServices(IServiceCollection services)
        {
            // TryAddEnumerable skips a repeat of the same service and implementation pair, so
            // calling AddHalJsonFormatters twice still adds one formatter.
            services.TryAddEnumerable(
                ServiceDescriptor.Transient<IConfigureOptions<MvcOptions>, HalJsonMvcOptionsSetup>());
        }
    }
}
