/*
 * Registers PostgreSQL-backed Hangfire storage from configured connection strings. The provider
 * overload takes storage options from DI or defaults, turns on schema preparation under the given
 * schema name, resolves the named connection and hands it to the second overload. That overload
 * makes sure the database exists through HangfireContext before calling UsePostgreSqlStorage;
 * other connection types raise NotSupportedException.
 */
using Extensions.EntityFramework.Configuration;
using Extensions.Hangfire.Filters;
using Extensions.Hangfire.States;

using Hangfire;
using Hangfire.PostgreSql;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using System;

namespace Extensions.Hangfire;

public static class GlobalConfigurationExtensions
{
    public static IGlobalConfiguration ConfigureConnection(
        this IGlobalConfiguration globalConfiguration,
        IServiceProvider provider,
        string connectionName,
        string schemaName = "hangfire")
    {
        if(globalConfiguration is null) throw new ArgumentNullException(nameof(globalConfiguration));
        if(provider is null) throw new ArgumentNullException(nameof(provider));

        // A null or empty name falls back to "DefaultConnection".
        if(string.IsNullOrEmpty(connectionName)) connectionName = "DefaultConnection";

        // GetService returns null when no options are registered, so defaults are built instead.
        var storageOptions = provider.GetService<IOptions<PostgreSqlStorageOptions>>()?.Value
            ?? new PostgreSqlStorageOptions();

        storageOptions.PrepareSchemaIfNecessary = true;
        storageOptions.SchemaName = schemaName;

        // Throws if ConnectionStringsOptions is not registered.
        var connection = provider.GetRequiredService<IOptions<ConnectionStringsOptions>>().Value.GetConnection(connectionName);

        return globalConfiguration.ConfigureConnection(connection, storageOptions);
    }

    public static IGlobalConfiguration ConfigureConnection(
        this IGlobalConfiguration globalConfiguration,
        Connection connection,
        PostgreSqlStorageOptions storageOptions)
    {
        // A null connection and an empty connection string both end here.
        if(string.IsNullOrEmpty(connection?.ConnectionString)) throw new ArgumentNullException(nameof(Connection.ConnectionString));

        if(connection.ConnectionType == ConnectionType.PostgreSql)
        {
            var dbOptionsBuilder = new DbContextOptionsBuilder<HangfireContext>();
            dbOptionsBuilder.UseNpgsql(connection.ConnectionString);

            using(var context = new HangfireContext(dbOptionsBuilder.Options))
            {
                // The context's model has no entity types, so EnsureCreated only creates the
                // database when it is missing; Hangfire's own tables come from the storage step
                // when PrepareSchemaIfNecessary is set.
                context.Database.EnsureCreated();
            }

            globalConfiguration.UsePostgreSqlStorage(connection.ConnectionString, storageOptions);
        }
        else
        {
            throw new NotSupportedException("This database type is not currently supported.");
        }

        return globalConfiguration;
    }
}
