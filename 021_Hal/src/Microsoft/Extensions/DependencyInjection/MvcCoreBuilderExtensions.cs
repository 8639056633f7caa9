using Hal.Internal;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    ///     Extension methods for MVC's <see cref="IMvcCoreBuilder" />.
    /// </summary>
    public static class MvcCoreBuilderExtensions
    {
        /// <summary>
        ///     Adds HAL+JSON specific formatters to MVC.
        /// </summary>
        /// <remarks>
        ///     Specifically, it adds a special output formatter that supports the
        ///     <c>application/hal+json</c> content type.
        /// </remarks>
        /// <param name="builder">The <see cref="IMvcCoreBuilder" />.</param>
        /// <returns>The <see cref="IMvcCoreBuilder" />.</returns>
        public static IMvcCoreBuilder AddHalJsonFormatters(this IMvcCoreBuilder builder)
        {
            if (builder == null) throw new System.ArgumentNullException(nameof(builder));

            AddJsonFormatterServices(builder.Services);

            return builder;
        }

        /// <summary>
        /// Same registration as the full MVC builder. The formatter is created by an options setup
        /// when MvcOptions are built, using the app's Newtonsoft settings.
        /// </summary>
        internal static void AddJsonFormatterServices(IServiceCollection services)
        {
            // TryAddEnumerable ignores a second identical descriptor, so calling both builder
            // extensions, or one of them twice, registers the setup once.
            services.TryAddEnumerable(
                ServiceDescriptor.Transient<IConfigureOptions<MvcOptions>, HalJsonMvcOptionsSetup>());
        }
    }
}
