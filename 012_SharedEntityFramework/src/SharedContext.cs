using System;
using Core.EntityFramework.Configuration;
using Extensions.EntityFramework;
using Extensions.EntityFramework.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Shared.EntityFramework.Configuration;
using Shared.EntityFramework.Entities;

namespace Shared.EntityFramework
{
    /// <summary>
    /// Represents the database session.
    /// </summary>
    public class SharedContext : DbContext
    {
        /// <summary>
        /// Both fields are non-null after either constructor.
        /// </summary>
        private readonly IOptions<ConnectionStringsOptions> _connectionStrings;
        private readonly IDbContextOptions _contextOptions;

        /// <summary>
        /// Initializes an instance of <see cref="SharedContext" />.
        /// </summary>
        /// <param name="connectionStrings">An instance of <see cref="ConnectionStringsOptions" />.</param>
        /// <param name="contextOptions">An instance of <see cref="IDbContextOptions" />.</param>
        /// <param name="options">The context options.</param>
        public SharedContext(
            IOptions<ConnectionStringsOptions> connectionStrings,
            IDbContextOptions contextOptions,
            DbContextOptions<SharedContext> options)
            : base(options)
        {
            _connectionStrings = connectionStrings ?? throw new ArgumentNullException(nameof(connectionStrings));
            _contextOptions = contextOptions ?? throw new ArgumentNullException(nameof(contextOptions));
        }

        /// <summary>
        /// Initializes an instance of <see cref="SharedContext" />.
        /// </summary>
        /// <param name="connectionStrings">An instance of <see cref="ConnectionStringsOptions" />.</param>
        /// <param name="contextOptions">An instance of <see cref="IDbContextOptions" />.</param>
        /// <param name="options">The context options.</param>
        protected SharedContext(
            IOptions<ConnectionStringsOptions> connectionStrings,
            IDbContextOptions contextOptions,
            DbContextOptions options)
            : base(options)
        {
            // Takes the non-generic options so that derived contexts can pass their own
            // DbContextOptions<TDerived>.
            _connectionStrings = connectionStrings ?? throw new ArgumentNullException(nameof(connectionStrings));
            _contextOptions = contextOptions ?? throw new ArgumentNullException(nameof(contextOptions));
        }

        /// <summary>
        /// Gets all systems.
        /// </summary>
        public DbSet<BaseSystem> AllSystems => Set<BaseSystem>();

        /// <summary>
        /// Gets systems.
        /// </summary>
        public DbSet<Entities.System> Systems => Set<Entities.System>();

        /// <summary>
        /// Gets systems virtual types.
        /// </summary>
        public DbSet<SystemVirtualType> VirtualTypes => Set<SystemVirtualType>();

        /// <summary>
        /// Gets the settings.
        /// </summary>
        public DbSet<Setting> Settings => Set<Setting>();

        /// <inheritdoc />
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Options that were already configured, for example through contextOptionsAction, take
            // precedence. Otherwise the connection string named "SharedContext" is used.
            if (!optionsBuilder.IsConfigured && _connectionStrings != null)
            {
                optionsBuilder.ConfigureConnection(_connectionStrings, "SharedContext", null);
            }

            base.OnConfiguring(optionsBuilder);
        }

        /// <inheritdoc />
        protected override void OnModelCreating(ModelBuilder builder)
        {
            base.OnModelCreating(builder);
            // SQLite has no schemas, so no default schema is set there. A blank schema keeps the
            // provider default. EF Core caches the model per context type, so the schema seen by
            // the first instance applies to every later instance.
            if (!Database.ProviderName.IsSqlite() && !string.IsNullOrWhiteSpace(_contextOptions.Schema))
            {
                builder.HasDefaultSchema(_contextOptions.Schema);
            }
            // AllSystems and Systems share the "Systems" table. Rows are told apart by the int
            // "Discriminator" column, where System is 0, so any new derived type needs its own
            // distinct value.
            builder.Entity<BaseSystem>(
                /*
                    From: https://www.learnentityframeworkcore.com/configuration/one-to-many-relationship-configuration
                    By default, the relationships between entities are enforced to have a cascade behavior on delete,
                    which means that if an entity is deleted, the related dependent entities are automatically deleted
                    as well. To change what happens when a principal is deleted This is only enforced when the:
                    principal is deleted via DbContext.SaveChanges(), i.e., when
                    the deletion is propagated to the FK of the dependent entity.
                */
                x =>
                {
                    // Primary key
                    x.HasKey(p => p.Id);

                    // Database generated...
                    x.Property(p => p.Id).ValueGeneratedOnAdd();

                    // Index values
                    x.HasIndex(p => p.NormalizedName);

                    // Set inheritance base class...
                    x.HasDiscriminator<int>("Discriminator")
                    .HasValue<Shared.EntityFramework.Entities.System>(0);

                    // This index and the NormalizedName index are not unique, so the database
                    // accepts duplicate names and secondary ids.
                    x.HasIndex(p => p.SecondaryId);

                    // Set tables...
                    x.ToTable("Systems");
                });

            // The alternate key allows each VirtualType only once per system. Deleting a system
            // cascades to its virtual types.
            builder.Entity<SystemVirtualType>(
                /*
                    From: https://www.learnentityframeworkcore.com/configuration/one-to-many-relationship-configuration
                    By default, the relationships between entities are enforced to have a cascade behavior on delete,
                    which means that if an entity is deleted, the related dependent entities are automatically deleted
                    as well. To change what happens when a principal is deleted This is only enforced when the:
                    principal is deleted via DbContext.SaveChanges(), i.e., when
                    the deletion is propagated to the FK of the dependent entity.
                */
                x =>
                {
                    // Primary key
                    x.HasKey(p => p.Id);

                    // Define alternate key...
                    x.HasAlternateKey(p => new { p.SystemId, p.VirtualType });

                    // Define 1 to many relations
                    x.HasOne<BaseSystem>()
                        .WithMany(p => p.VirtualTypes)
                        .HasForeignKey(p => p.SystemId)
                        .OnDelete(DeleteBehavior.Cascade);

                    // Set tables...
                    x.ToTable("SystemVirtualTypes");
                });

            // The composite key lets the same Name exist under different setting types. With no
            // ToTable call, the table name follows the Settings DbSet.
            builder.Entity<Setting>(
                    /*
                        From: https://www.learnentityframeworkcore.com/configuration/one-to-many-relationship-configuration
                        By default, the relationships between entities are enforced to have a cascade behavior on delete,
                        which means that if an entity is deleted, the related dependent entities are automatically deleted
                        as well. To change what happens when a principal is deleted This is only enforced when the:
                        principal is deleted via DbContext.SaveChanges(), i.e., when
                        the deletion is propagated to the FK of the dependent entity.
                    */
                    x =>
                    {
                        // Primary key
                        x.HasKey(p => new
                        {
                            p.Type,
                            p.Name
                        });
                    });
        }
    }
}
