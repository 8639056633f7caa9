using System;

using Extensions.Cryptography.Configuration;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Extensions.Cryptography.Extensions
{
    /// <summary>
    /// Registers options of TOptions together with a SecuredOptions post-configure step, so values
    /// marked with SecuredAttribute are decrypted after binding.
    /// </summary>
    public static class SecureOptionsExtensions
    {
        /// <summary>
        /// Registers a configuration instance which TOptions will bind against and listens for changes in the options.
        /// </summary>
        /// <typeparam name="TOptions">The options type to be configured.</typeparam>
        /// <param name="services">The service collection.</param>
        /// <param name="config">The configuration being bound.</param>
        /// <returns>The service collection.</returns>
        public static IServiceCollection ConfigureSecure<
            TOptions>(this IServiceCollection services, IConfiguration config)
            where TOptions : class =>
            ConfigureSecure<TOptions>(services, Options.DefaultName, config);

        /// <summary>
        /// Registers a configuration instance which TOptions will bind against and listens for changes in the options.
        /// </summary>
        /// <typeparam name="TOptions">The options type to be configured.</typeparam>
        /// <param name="services">The service collection.</param>
        /// <param name="name">The name of the options instance.</param>
        /// <param name="config">The configuration being bound.</param>
        /// <returns>The service collection.</returns>
        public static IServiceCollection ConfigureSecure<
            TOptions>(
            this IServiceCollection services,
            string name,
            IConfiguration config)
            where TOptions : class =>
            ConfigureSecure<TOptions>(services, name, config, _ => { });

        /// <summary>
        /// Registers a configuration instance which TOptions will bind against and listens for changes in the options.
        /// </summary>
        /// <typeparam name="TOptions">The options type to be configured.</typeparam>
        /// <param name="services">The service collection.</param>
        /// <param name="config">The configuration being bound.</param>
        /// <param name="configureBinder">Used to configure the <see cref="BinderOptions" />.</param>
        /// <returns>The service collection.</returns>
        public static IServiceCollection ConfigureSecure<
            TOptions>(
            this IServiceCollection services,
            IConfiguration config,
            Action<BinderOptions>? configureBinder)
            where TOptions : class =>
            ConfigureSecure<TOptions>(services, Options.DefaultName, config, configureBinder);

        /// <summary>
        /// Registers a configuration instance which TOptions will bind against and listens for changes in the options.
        /// </summary>
        /// <typeparam name="TOptions">The options type to be configured.</typeparam>
        /// <param name="services">The service collection.</param>
        /// <param name="name">The name of the options instance.</param>
        /// <param name="config">The configuration being bound.</param>
        /// <param name="configureBinder">Used to configure the <see cref="BinderOptions" />.</param>
        /// <returns>The service collection.</returns>
        public static IServiceCollection ConfigureSecure<
            TOptions>(
            this IServiceCollection services,
            string name,
            IConfiguration config,
            Action<BinderOptions>? configureBinder)
            where TOptions : class
        {
            // A null collection is not rejected in this overload: each registration is skipped and
            // null is returned.
            services?.AddOptions();
            services?.AddCryptography();
            // Binding from config is an IConfigureOptions step, so it always runs before the
            // decryption below, whatever the registration order.
            services
                ?.Configure<TOptions>(name, config, configureBinder);
            // The name is captured so that only the options instance with this name is decrypted.
            // Each call adds another post-configure registration, so calling it twice for the same
            // name decrypts twice.
            services?.AddSingleton<IPostConfigureOptions<TOptions>, SecuredOptions<TOptions>>(provider =>
                                                                                                  new SecuredOptions<TOptions>(name, provider));

            return services!;
        }

        /// <summary>
        /// Registers an action used to configure a particular type of options.
        /// Note: These are run before all <seealso cref="IPostConfigureOptions{TOptions}" />.
        /// </summary>
        /// <typeparam name="TOptions">The options type to be configured.</typeparam>
        /// <param name="services">The service collection.</param>
        /// <param name="configureOptions">The action used to configure the options.</param>
        /// <returns>The service collection.</returns>
        public static IServiceCollection ConfigureSecure<
            TOptions>(this IServiceCollection services, Action<TOptions> configureOptions)
            where TOptions : class => ConfigureSecure<TOptions>(services, Options.DefaultName, configureOptions);

        /// <summary>
        /// Registers an action used to configure a particular type of options.
        /// Note: These are run before all <seealso cref="IPostConfigureOptions{TOptions}" />.
        /// </summary>
        /// <typeparam name="TOptions">The options type to be configured.</typeparam>
        /// <param name="services">The service collection.</param>
        /// <param name="name">The name of the options instance.</param>
        /// <param name="configureOptions">The action used to configure the options.</param>
        /// <returns>The service collection.</returns>
        public static IServiceCollection ConfigureSecure<
            TOptions>(this IServiceCollection services, string name, Action<TOptions> configureOptions)
            where TOptions : class
        {
            // Unlike the configuration overloads, this overload throws on null arguments.
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            if (configureOptions == null)
            {
                throw new ArgumentNullException(nameof(configureOptions));
            }

            services.AddOptions();
            services.AddCryptography();
            // This action runs before every post-configure step, so it must set values that are
            // still encrypted.
            services.Configure(name, configureOptions);
            services.AddSingleton<IPostConfigureOptions<TOptions>, SecuredOptions<TOptions>>(provider =>
                                                                                                 new SecuredOptions<TOptions>(name, provider));

            return services;
        }
    }
}
