using System;
using Extensions.EntityFramework.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Npgsql;

namespace Extensions.EntityFramework
{
    /// <summary>
    /// Provides extension methods for <see cref="DbContextOptionsBuilder"/>.
    /// </summary>
    public static class DbContextOptionsBuilderExtensions
    {
        /// <summary>
        /// Configures a database connection that the source context is to use.
        /// </summary>
        /// <remarks>This does not support secure connection strings.</remarks>
        /// <param name="options">The source options used to configure a database connection.</param>
        /// <param name="connectionString">The connection string for the database.</param>
        /// <param name="connectionType">The type of database connection to use.</param>
        /// <param name="assemblyName">The name of the assembly in which to search for migrations.</param>
        /// <returns>The current <see cref="DbContextOptionsBuilder"/> instance.</returns>
        [Obsolete("This does not support secure connection strings")]
        public static DbContextOptionsBuilder ConfigureConnection(this DbContextOptionsBuilder options, string connectionString, ConnectionType connectionType, string? assemblyName = null)
        {
            // Only PostgreSQL is wired up. SqlServer exists in ConnectionType but is rejected here
            // like any other value.
            if (connectionType == ConnectionType.PostgreSql)
            {
                options.UseNpgsql(connectionString, builder =>
                {
                    // An empty name leaves EF's default migrations assembly in place.
                    if (!string.IsNullOrEmpty(assemblyName))
                    {
                        builder.MigrationsAssembly(assemblyName);
                    }
                });
            }
            else
            {
                throw new NotSupportedException("This database type is not currently supported.");
            }

            return options;
        }

        /// <summary>
        /// Configures a database connection that the source context is to use.
        /// </summary>
        /// <param name="options">The source options used to configure a database connection.</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="connectionName">The name of the connection string.</param>
        /// <param name="assemblyName">The name of the assembly in which to search for migrations.</param>
        /// <returns>The current <see cref="DbContextOptionsBuilder"/> instance.</returns>
        public static DbContextOptionsBuilder ConfigureConnection(this DbContextOptionsBuilder options, IServiceProvider serviceProvider, string? connectionName = null, string? assemblyName = null)
        {
            if (serviceProvider is null)
            {
                throw new ArgumentNullException(nameof(serviceProvider));
            }

            // Throws when IOptions<ConnectionStringsOptions> is not registered, so
            // AddConnectionStrings must run on that container first.
            return options.ConfigureConnection(serviceProvider.GetRequiredService<IOptions<ConnectionStringsOptions>>(), connectionName, assemblyName);
        }

        /// <summary>
        /// Configures a database connection that the source context is to use.
        /// </summary>
        /// <param name="options">The source options used to configure a database connection.</param>
        /// <param name="optionsAccessor">The accessor for connection string options.</param>
        /// <param name="connectionName">The name of the connection string.</param>
        /// <param name="assemblyName">The name of the assembly in which to search for migrations.</param>
        /// <returns>The current <see cref="DbContextOptionsBuilder"/> instance.</returns>
        public static DbContextOptionsBuilder ConfigureConnection(this DbContextOptionsBuilder options, IOptions<ConnectionStringsOptions> optionsAccessor, string? connectionName = null, string? assemblyName = null)
        {
            if (options is null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            if (optionsAccessor is null)
            {
                throw new ArgumentNullException(nameof(optionsAccessor));
            }

            // Null or empty falls back to the "DefaultConnection" entry.
            if (string.IsNullOrEmpty(connectionName))
            {
                connectionName = "DefaultConnection";
            }

            // Returns null when the name is missing from configuration. The overload below then
            // throws ArgumentNullException for connection.
            var connection = optionsAccessor.Value.GetConnection(connectionName);
            return options.ConfigureConnection(connection, assemblyName);
        }

        /// <summary>
        /// Configures a database connection that the source context is to use.
        /// </summary>
        /// <param name="options">The source options used to configure a database connection.</param>
        /// <param name="connection">The connection string.</param>
        /// <param name="assemblyName">The name of the assembly in which to search for migrations.</param>
        /// <returns>The current <see cref="DbContextOptionsBuilder"/> instance.</returns>
        public static DbContextOptionsBuilder ConfigureConnection(this DbContextOptionsBuilder options, Connection connection, string? assemblyName = null)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // Same provider rule as the string overload: anything other than PostgreSql throws
            // NotSupportedException.
            if (connection.ConnectionType == ConnectionType.PostgreSql)
            {
                options.UseNpgsql(connection.ConnectionString, builder =>
                {
                    if (!string.IsNullOrEmpty(assemblyName))
                    {
                        builder.MigrationsAssembly(assemblyName);
                    }
                });
            }
            else
            {
                throw new NotSupportedException("This database type is not currently supported.");
            }
            return options;
        }
    }
}
