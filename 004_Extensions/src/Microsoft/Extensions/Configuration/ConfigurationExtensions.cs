using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Extensions.Cryptography.Extensions;
using Extensions.EntityFramework.Configuration;
using Microsoft.Extensions.Configuration;

namespace Microsoft.Extensions.Configuration
{
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// Checks safely whether a given <paramref name="name"/> is of a known connection type, irrespective of whether there is a valid <paramref name="name"/> or not
        /// </summary>
        /// <param name="configuration">The empty-configurable source to be operated on.</param>
        /// <param name="name">The connection or data source name.</param>
        /// <returns>The connection type, or <c>null</c> if not found</returns>
        public static ConnectionType? GetConnectionType(this IConfiguration configuration, string name)
        {
            // Never throws on bad input: a null configuration or an empty name yields null.
            if (configuration is null || string.IsNullOrEmpty(name))
            {
                return null;
            }

            var section = configuration.GetSection("ConnectionStrings");
            if (section is not null)
            {
                var key = $"{name}Type";
                var value = section[key];
                // Unlike ConnectionStringsOptions, a missing or unparseable type gives null here,
                // not PostgreSql. Callers can tell "not configured" from "PostgreSql".
                if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, true, out ConnectionType connectionType))
                {
                    return connectionType;
                }
            }

            return null;
        }

        /// <summary>
        /// Configures a database connection that the source context is to use.
        /// </summary>
        /// <typeparam name="TContext">The type of database context that will be configured.</typeparam>
        /// <param name="builder">The empty-configurable source to be operated on.</param>
        /// <param name="optionsAction">A delegate that is used to configure a DbContextOptions.</param>
        /// <returns>The current <see cref="DbContextOptionsBuilder{TContext}"/> instance.</returns>
        public static DbContextOptionsBuilder<TContext> ConfigureEfConfigurationSource<TContext>(this IConfigurationBuilder builder,
            Action<IServiceProvider, DbContextOptionsBuilder> optionsAction)
            where TContext : DbContext
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            // The configuration is built once up front so the encryption settings and the
            // connection strings come from the same snapshot.
            var source = builder.Build();
            var encryptionConfigurationSection = source.GetSection("Encryption");
            var collection = new ServiceCollection();
            collection
                .AddCryptography()
                .WithLogging(source)
                .WithOptions(encryptionConfigurationSection)
                .AddKey("pass.key", encryptionConfigurationSection);
            collection.AddConnectionStrings(source);
            var provider = collection.BuildServiceProvider();
            // The scope is disposed when this method returns. optionsAction must resolve
            // everything it needs from the provider before returning.
            using var scope = provider.CreateScope();
            var options = new DbContextOptionsBuilder<TContext>();
            // Without an action, an unconfigured builder is returned.
            if (optionsAction is not null)
            {
                optionsAction.Invoke(scope.ServiceProvider, options);
            }
            return options;
        }
    }
}
