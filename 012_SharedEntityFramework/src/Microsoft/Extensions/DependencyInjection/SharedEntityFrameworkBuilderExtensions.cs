using System;
using System.Linq;
using AutoMapper;
using AutoMapper.Extensions.ExpressionMapping;
using Core.EntityFramework.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Shared.Configuration.DependencyInjection;
using Shared.EntityFramework;
using Shared.EntityFramework.Configuration;
using Shared.EntityFramework.Services;
using Shared.EntityFramework.Stores;
using Shared.Stores;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    ///     Provides extension methods for configuring MideNo.Shared with EntityFramework in <see cref="ISharedBuilder"/>.
    /// </summary>
    public static class SharedEntityFrameworkBuilderExtensions
    {
        /// <summary>
        ///     Adds the default MideNo.Shared EntityFramework stores.
        /// </summary>
        /// <param name="builder">The <see cref="ISharedBuilder"/> instance this method extends.</param>
        /// <param name="contextOptionsAction">An action to configure the <see cref="DbContextOptions"/> for the context.</param>
        /// <returns>The instance of <see cref="ISharedBuilder"/> used for configuration.</returns>
        public static ISharedBuilder AddEntityFrameworkStores(
            this ISharedBuilder builder,
            Action<IServiceProvider, DbContextOptionsBuilder> contextOptionsAction = null)
        {
            // Uses SharedContext itself as the concrete context type.
            return
                AddEntityFrameworkStores<SharedContext>(
                    builder,
                    contextOptionsAction);
        }

        /// <summary>
        ///     Adds the MideNo.Shared EntityFramework stores for a custom <see cref="SharedContext"/>.
        /// </summary>
        /// <param name="builder">The <see cref="ISharedBuilder"/> instance this method extends.</param>
        /// <param name="contextOptionsAction">An action to configure the <see cref="DbContextOptions"/> for the context.</param>
        /// <typeparam name="TContext">
        ///     The type of <see cref="SharedContext"/>
        /// </typeparam>
        /// <returns>The instance of <see cref="ISharedBuilder"/> used for configuration.</returns>
        public static ISharedBuilder AddEntityFrameworkStores<TContext>(
            this ISharedBuilder builder,
            Action<IServiceProvider, DbContextOptionsBuilder> contextOptionsAction = null)
            where TContext : SharedContext
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            // Registers TContext under the SharedContext service type, so stores that ask for
            // SharedContext receive the custom context.
            builder.Services.AddDbContext<SharedContext, TContext>(
                contextOptionsAction);
            // TryAdd keeps any earlier registration, so a caller can swap in its own store or
            // normalizer by registering it before this call.
            builder.Services.TryAddScoped<ISystemStore, SystemStore>();
            builder.Services.TryAddScoped<ISettingsStore, SettingsStore>();
            builder.Services.TryAddScoped<ILookupNormalizer, UpperInvariantNormalizer>();
            // Supplies the Schema that SharedContext.OnModelCreating reads.
            builder.Services.TryAddScoped<IDbContextOptions, SharedContextOptions>();
            builder.Services.AddAutoMapper(
                configuration =>
                {
                    // Null source collections and values stay null in the destination instead of
                    // becoming empty objects.
                    configuration.AllowNullCollections = true;
                    configuration.AllowNullDestinationValues = true;
                    // Lets expressions written against one type, such as query predicates, be
                    // mapped onto the other type.
                    configuration.AddExpressionMapping();
                }, AppDomain.CurrentDomain.GetAssemblies().Where(x => x.FullName.StartsWith("MideNo")));
            return builder;
        }
    }
}
