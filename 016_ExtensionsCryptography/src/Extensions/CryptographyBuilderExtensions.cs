/*
 * Registers the encryption service and its providers in a dependency-injection container and
 * returns a builder. The builder's extension methods add logging, general options and keys.
 * AddCryptography is the entry point; the With* and AddKey methods then configure the same
 * IServiceCollection through builder.Services and return the builder, so calls can be chained. The
 * CryptographyOptions and CryptographyKeyOptions registered here are what EncryptionService reads
 * through its option snapshots.
 */
using System;
using Extensions.Cryptography.Configuration;
using Extensions.Cryptography.Providers;
using Extensions.DependencyInjection;
using Extensions.Logging.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Extensions.Cryptography.Extensions
{
    /// <summary>
    /// Each method returns the builder passed in, except AddCryptography, which creates it.
    /// </summary>
    public static class CryptographyBuilderExtensions
    {
        /// <summary>
        /// Adds encryption services
        /// </summary>
        public static ICryptographyBuilder AddCryptography(this IServiceCollection services)
        {
            // TryAddScoped leaves an existing IEncryptionService registration in place, so an
            // implementation registered earlier wins and repeated calls add nothing. The scoped
            // lifetime matches the IOptionsSnapshot dependencies, which are themselves scoped.
            services?.TryAddScoped<IEncryptionService, EncryptionService>();
            // With a null collection, both registrations are skipped and the builder is still
            // created around null.
            services?.TryAddAll<IEncryptionProvider>(ServiceLifetime.Scoped);

            return new CryptographyBuilder(services);
        }

        /// <summary>
        /// Adds logging services to the container.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <returns>The same builder instance.</returns>
        public static ICryptographyBuilder WithLogging(this ICryptographyBuilder builder)
        {
            // Registers the standard logging services so that ILogger<EncryptionService> can be
            // resolved.
            builder.Services.AddLogging();
            return builder;
        }

        /// <summary>
        /// Adds Encryption Logging
        /// </summary>
        public static ICryptographyBuilder WithLogging(this ICryptographyBuilder builder, IConfiguration configuration)
        {
            builder.Services.AddLogging(configuration);
            return builder;
        }

        /// <summary>
        /// Adds the given CryptographyOptions to the container.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="configurationSection">The options.</param>
        /// <returns>The same builder instance.</returns>
        public static ICryptographyBuilder WithOptions(this ICryptographyBuilder builder,
            IConfiguration configurationSection)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            // Binds the section's values, such as ShowSensitiveData, onto the default-named
            // CryptographyOptions.
            builder.Services.Configure<CryptographyOptions>(configurationSection);

            return builder;
        }

        /// <summary>
        /// Adds the given CryptographyOptions to the container.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="configAction">The configuration action.</param>
        /// <returns>The same builder instance.</returns>
        public static ICryptographyBuilder WithOptions(this ICryptographyBuilder builder,
            Action<CryptographyOptions> configAction)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            if (configAction == null) throw new ArgumentNullException(nameof(configAction));

            // The action runs when an options instance is created, after configurations registered
            // before it, so a later call overrides values set by an earlier one.
            builder.Services.Configure(configAction);

            return builder;
        }

        public static ICryptographyBuilder AddKey(this ICryptographyBuilder builder,
            IConfiguration configurationSection)
        {
            // Options.DefaultName is the empty string, so this fills the key options that
            // IOptionsSnapshot.Value, and through it EncryptionService, reads.
            return builder.AddKey(Options.DefaultName, configurationSection);
        }

        public static ICryptographyBuilder AddKey(this ICryptographyBuilder builder, string name,
            IConfiguration configurationSection)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            if (name == null) throw new ArgumentNullException(nameof(name));

            // Key options registered under any name other than the default are reachable only
            // through a named options lookup, not through Value.
            builder.Services.Configure<CryptographyKeyOptions>(name,  configurationSection);

            return builder;
        }

        public static ICryptographyBuilder AddKey(this ICryptographyBuilder builder,
            Action<CryptographyKeyOptions> configAction)
        {
            // Same default-name routing as the configuration-section overload above.
            return builder.AddKey(Options.DefaultName, configAction);
        }

        public static ICryptographyBuilder AddKey(this ICryptographyBuilder builder, string name,
            Action<CryptographyKeyOptions> configAction)
        {
            if (builder == null) throw new ArgumentNullException(nameof(builder));
            if (name == null) throw new ArgumentNullException(nameof(name));

            builder.Services.Configure(name, configAction);

            return builder;
        }
    }
}
