/*
 * Sets the database session's time zone to UTC when applied and back to the server default on
 * rollback, without changing any table. Both steps run as raw SQL. The target model it records
 * matches the MetaContext snapshot, so VersionHistory is still the only entity.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Core.EntityFramework;

#nullable disable

namespace Api.Server.Migrations.Meta
{
    [DbContext(typeof(MetaContext))]
    [Migration("20230517195925_Version_2_17_0")]
    public partial class Version_2_17_0 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A plain SET changes the setting only for the current PostgreSQL session, so it lasts
            // as long as that connection stays open.
            migrationBuilder.Sql("SET TimeZone='UTC';");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql("SET TimeZone=DEFAULT;");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "6.0.16")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.Entity("Core.EntityFramework.Entities.VersionHistory", b =>
                {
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
