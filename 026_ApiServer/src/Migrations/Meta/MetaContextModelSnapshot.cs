/*
 * Records the current shape of the MetaContext model, which EF Core compares with the live model
 * when a new migration is added. The model holds one entity, VersionHistory, stored in the
 * __VersionHistory table and keyed by its version text, with the time each version was applied.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Core.EntityFramework;

#nullable disable

namespace Api.Server.Migrations.Meta
{
    [DbContext(typeof(MetaContext))]
    partial class MetaContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "6.0.16")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.Entity("Core.EntityFramework.Entities.VersionHistory", b =>
                {
                    // The CLR property SerializedVersion is stored in a column named Version, and
                    // that column is the primary key.
                    b.Property<string>("SerializedVersion")
                        .HasColumnType("text")
                        .HasColumnName("Version");

                    b.Property<DateTimeOffset>("Applied")
                        .HasColumnType("timestamp with time zone");

                    b.HasKey("SerializedVersion");

                    b.ToTable("__VersionHistory", (string)null);
                });
        }
    }
}
