using Core.EntityFramework.Entities;
using Microsoft.EntityFrameworkCore;

namespace Core.EntityFramework;

/// <summary>
/// Represents a context for meta database.
/// </summary>
public class MetaContext : DbContext
{
    /// <summary>
    /// Initialize an instance of <see cref="MetaContext"/>
    /// </summary>
    /// <param name="options"></param>
    public MetaContext(DbContextOptions<MetaContext> options) : base(options)
    {
    }

    /// <summary>
    /// Gets the version history of this application.
    /// </summary>
    public DbSet<VersionHistory> History => Set<VersionHistory>();

    /// <inheritdoc />
    protected override void OnModelCreating(ModelBuilder builder)
    {
        base.OnModelCreating(builder);

        builder.Entity<VersionHistory>(
            x =>
            {
                // The serialized version is the primary key, so each version can be recorded only
                // once; the property is stored in a column named Version.
                x.HasKey(p => p.SerializedVersion);
                x.Property(p => p.SerializedVersion)
                    .HasColumnName("Version");
                // History lives in its own table, apart from the business tables.
                x.ToTable("__VersionHistory");
            });
    }
}
