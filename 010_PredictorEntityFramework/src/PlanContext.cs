/*
 * Entity Framework Core context holding prediction plans and their jobs. The provider comes from
 * the registration's options or, failing that, from a connection string named after the context.
 * The default schema comes from the injected IDbContextOptions and is applied when the model is
 * built.
 */
#region Using Directives

using System;
using Extensions.EntityFramework;
using Extensions.EntityFramework.Configuration;
using Core.EntityFramework.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Predictor.EntityFramework.Entities.Plan;

#endregion

namespace Predictor.EntityFramework;

/// <inheritdoc />
public class PlanContext : DbContext
{
    #region Fields

    /// <summary>
    /// Source of the connection string used only when the provider was not configured through the
    /// registration.
    /// </summary>
    private readonly IOptions<ConnectionStringsOptions> _connectionStrings;
    /// <summary>
    /// Supplies the default schema read in OnModelCreating.
    /// </summary>
    private readonly IDbContextOptions _storeOptions;

    #endregion

    #region Constructors

    /// <inheritdoc cref="PlanContext" />
    public PlanContext(IOptions<ConnectionStringsOptions> connectionStrings, IDbContextOptions storeOptions, DbContextOptions<PlanContext> options) : base(options)
    {
        _connectionStrings = connectionStrings ?? throw new ArgumentNullException(nameof(connectionStrings));
        _storeOptions = storeOptions ?? throw new ArgumentNullException(nameof(storeOptions));
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the <see cref="DbSet{TEntity}" /> of <see cref="PredictionPlan" />.
    /// </summary>
    public DbSet<PredictionPlan> Plans => Set<PredictionPlan>();

    #endregion

    #region Methods

    /// <inheritdoc />
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // The connection string keyed by the context name is used only when the registration's
        // options left the provider unset.
        if (!optionsBuilder.IsConfigured && _connectionStrings != null)
        {
            optionsBuilder.ConfigureConnection(_connectionStrings, nameof(PlanContext));
        }
        
        base.OnConfiguring(optionsBuilder);
    }

    /// <inheritdoc />
    protected override void OnModelCreating(ModelBuilder builder)
    {
        base.OnModelCreating(builder);

        // SQLite has no schemas, so the default schema is skipped there, as it is when Schema is
        // empty or whitespace; the tables then use the provider's default schema.
        if (!Database.ProviderName.IsSqlite() && !string.IsNullOrWhiteSpace(_storeOptions.Schema))
        {
            builder.HasDefaultSchema(_storeOptions.Schema);
        }
        
        builder.Entity<PredictionPlan>(x =>
        {
            x.ToTable("Plans");
            x.HasKey(p => p.Id);
            // Each serialized property maps to a column named without the Serialized prefix and is
            // stored as jsonb, a PostgreSQL type; for example, SerializedSteps becomes Steps.
            x.Property(p => p.SerializedSteps).HasColumnName("Steps").HasColumnType("jsonb");
            x.Property(p => p.SerializedSystems).HasColumnName("Systems").HasColumnType("jsonb");
            x.Property(p => p.SerializedEvents).HasColumnName("Events").HasColumnType("jsonb");
            x.Property(p => p.SerializedBaselineSystems).HasColumnName("BaselineSystems").HasColumnType("jsonb");
        });

        builder.Entity<PredictionPlanJob>(x =>
        {
            x.HasKey(p => p.Id);
            // The job has no navigation back to its plan; PlanId is the foreign key, and the
            // plan's Jobs collection is the other end of the link.
            x.HasOne<PredictionPlan>().WithMany(p => p.Jobs).HasForeignKey(p => p.PlanId);
            // Jobs are stored in a table named Predictions, not one named after the entity.
            x.ToTable("Predictions");
        });
    }

    #endregion
}
