using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Internal;
using Microsoft.EntityFrameworkCore.Storage;
using Npgsql;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure.Internal;

namespace Extensions.EntityFramework
{
    /// <summary>
    /// Provides utility extensions methods for <see cref="DbContext"/>.
    /// </summary>
    public static class DbContextExtensions
    {
        /// <summary>
        /// Gets the name of the schema corresponding to the entity type with the specified name.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="entityName"/> is <c>null</c> or is the empty string.</exception>
        public static string GetSchemaName(this DbContext context, string entityName)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (string.IsNullOrEmpty(entityName))
            {
                throw new ArgumentNullException(nameof(entityName));
            }

            return context.Model.FindEntityType(entityName)!.GetSchema();
        }

        /// <summary>
        /// Gets the name of the table corresponding to the entity type with the specified name.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="context"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="entityName"/> is <c>null</c> or is the empty string.</exception>
        public static string? GetTableName(this DbContext context, string entityName)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (string.IsNullOrEmpty(entityName))
            {
                throw new ArgumentNullException(nameof(entityName));
            }

            return context.Model.FindEntityType(entityName)?.GetTableName();
        }

        /// <summary>
        /// Looks up by entity type name, usually the full CLR name such as "MyApp.Models.Order".
        /// Returns null when the model has no such type, instead of throwing.
        /// </summary>
        public static TableInfo? GetTableInfo(this DbContext context, string entityName)
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (string.IsNullOrEmpty(entityName))
            {
                throw new ArgumentNullException(nameof(entityName));
            }

            var entityType = context.Model.FindEntityType(entityName);
            if (entityType is not null)
            {
                return new()
                {
                    Schema = entityType.GetSchema(),
                    TableName = entityType.GetTableName()!
                };
            }
            return null;
        }

        /// <summary>
        /// Determines whether the specified <paramref name="providerName"/> is SQLite ADO.NET provider.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <returns><c>true</c> if the specified <paramref name="providerName"/> is SQLite; otherwise, <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="providerName"/> is <c>null</c>.</exception>
        /// <example>
        /// We can use the following code to check whether the current provider is SQLite or not.
        /// <code>
        /// using (var context = new DbContext())
        /// {
        ///     var providerName = context.Database.ProviderName;
        ///     bool isSqlite = providerName.IsSqlite();
        /// }
        /// </code>
        /// </example>
        public static bool IsSqlite(this string providerName)
        {
            if (providerName is null)
            {
                throw new ArgumentNullException(nameof(providerName));
            }

            // Ordinal comparison, so the provider name must match exactly, including case.
            return providerName.Equals("Microsoft.EntityFrameworkCore.Sqlite", StringComparison.Ordinal);
        }

        /// <summary>
        /// Determines whether the specified <paramref name="providerName"/> is PostgreSQL ADO.NET provider.
        /// </summary>
        /// <param name="providerName">Name of the provider.</param>
        /// <returns><c>true</c> if the specified <paramref name="providerName"/> is PostgreSQL; otherwise, <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="providerName"/> is <c>null</c>.</exception>
        /// <example>
        /// We can use the following code to check whether the current provider is PostgreSQL or not.
        /// <code>
        /// using (var context = new DbContext())
        /// {
        ///     var providerName = context.Database.ProviderName;
        ///     bool isPostgreSql = providerName.IsPostgreSql();
        /// }
        /// </code>
        /// </example>
        public static bool IsPostgreSql(this string providerName)
        {
            if (providerName is null)
            {
                throw new ArgumentNullException(nameof(providerName));
            }

            // This is the assembly name of the Npgsql EF Core provider, which is the value
            // Database.ProviderName reports for it. Matching is exact and case-sensitive.
            return providerName.Equals(typeof(NpgsqlOptionsExtension).GetTypeInfo().Assembly.GetName().Name, StringComparison.Ordinal);
        }

        /// <summary>
        /// Truncates the table of a given type.
        /// </summary>
        /// <typeparam name="T">The entity type.</typeparam>
        /// <param name="context">The source context to be operated on.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task<int> TruncateTableAsync<T>(this DbContext context, CancellationToken cancellationToken = default) where T : class
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var entityType = context.Model.FindEntityType(typeof(T));
            if (entityType is null)
            {
                throw new Exception($"Entity type '{typeof(T).FullName}' was not found.");
            }

            // SQLite has no TRUNCATE, so rows are deleted instead.
            if (context.Database.ProviderName!.IsSqlite())
            {
                return await context.Database.ExecuteSqlRawAsync($"DELETE FROM {QualifiedTableName(entityType)}", cancellationToken);
            }

            return await context.Database.ExecuteSqlRawAsync($"TRUNCATE TABLE {QualifiedTableName(entityType)}", cancellationToken);
        }

        /// <summary>
        /// The schema prefix is added only when the entity has one. Only the table name is quoted,
        /// so its case is kept in PostgreSQL.
        /// </summary>
        private static string QualifiedTableName(IReadOnlyEntityType entityType)
        {
            var schema = entityType.GetSchema();
            return $"{(schema is null ? string.Empty : schema + ".")}\"{entityType.GetTableName()}\"";
        }

        /// <summary>
        /// Adds a range of entities in bulk.
        /// </summary>
        /// <typeparam name="T">The entity type.</typeparam>
        /// <param name="context">The source context to be operated on.</param>
        /// <param name="items">The entities to save in bulk.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public static async Task BulkInsertAsync<T>(this DbContext context, IEnumerable<T> items, CancellationToken cancellationToken = default) where T : class
        {
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            // A null sequence is a no-op rather than an error.
            if (items is null)
            {
                return;
            }

            // Cancellation is checked here before any work starts. Rows are then written
            // synchronously, so the token is not observed between rows.
            cancellationToken.ThrowIfCancellationRequested();

            if (context.Database.IsNpgsql() &&
                context.Model.FindEntityType(typeof(T)) is { } entityType)
            {
                var typeMappingSource = context.GetService<IRelationalTypeMappingSource>();
                // Keeps properties with no value generator, plus those explicitly marked
                // ValueGenerated.Never. Database-generated columns such as identity keys are left
                // out so the database fills them.
                var properties = entityType.GetProperties()
                    .Where(x => !x.RequiresValueGenerator() || x.ValueGenerated == ValueGenerated.Never)
                    .ToList();
                // The COPY column list and the per-row writes both iterate this one list. The
                // binary format depends on that order matching exactly.
                var columns = properties.Select(x => $"\"{x.GetColumnName()}\"").ToList();
                var joinedColumns = string.Join(", ", columns);
                var copyFromCommand = $"COPY {QualifiedTableName(entityType)} ({joinedColumns}) FROM STDIN (FORMAT BINARY)";

                var conn = (NpgsqlConnection)context.Database.GetDbConnection();
                // The connection is opened only if it is closed, and then closed only in that
                // case. A connection the caller already opened stays open.
                var opened = conn.State == System.Data.ConnectionState.Open;
                if (!opened) await conn.OpenAsync(cancellationToken);
                try
                {
                    using var importer = conn.BeginBinaryImport(copyFromCommand);
                    foreach (var item in items)
                    {
                        importer.StartRow();
                        foreach (var property in properties)
                        {
                            // Reads through the change tracker so EF property names map to the CLR
                            // values, including shadow or converted members.
                            var value = context.Entry(item).Property(property.Name).CurrentValue;
                            var mapping = typeMappingSource!.FindMapping(property);
                            // Uses the mapped store type when it parses as an NpgsqlDbType,
                            // ignoring case: "integer" or "text" parse. "character varying(100)"
                            // or "timestamp with time zone" do not, and fall back to Npgsql
                            // inferring the type from the value.
                            if (mapping is not null && Enum.TryParse<NpgsqlTypes.NpgsqlDbType>(mapping.StoreType, true, out var npgsqlDbType))
                            {
                                importer.Write(value, npgsqlDbType);
                            }
                            else
                            {
                                importer.Write(value);
                            }
                        }
                    }
                    // Commits the import. Disposing the importer without this call cancels it, so
                    // an exception part-way leaves no rows.
                    importer.Complete();
                }
                finally
                {
                    if (!opened) conn.Close();
                }
            }
            else
            {
                // Other providers only start tracking the entities here. Nothing is written until
                // SaveChanges is called.
                await context.Set<T>().AddRangeAsync(items, cancellationToken);
            }
        }
    }
}
