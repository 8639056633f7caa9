/*
 * Creates the __VersionHistory table for MetaContext, with a non-null Version string as the
 * primary key and a non-null Applied timestamp, and drops the table again on rollback. Up and Down
 * undo each other. BuildTargetModel records the model as it stood after this step, and EF Core
 * uses that record to work out what the next migration must change.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Core.EntityFramework;

namespace Api.Server.Migrations.Meta
{
    [DbContext(typeof(MetaContext))]
    [Migration("20190802155909_Version2_5")]
    public class Version2_5 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "__VersionHistory",
                columns: table => new
                {
                    Version = table.Column<string>(nullable: false),
                    Applied = table.Column<DateTimeOffset>(nullable: false)
                },
                constraints: table =>
                {
                    // The key name is PK_ followed by the table name, and the table name's own two
                    // leading underscores make three in a row.
                    table.PrimaryKey("PK___VersionHistory", x => x.Version);
                });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "__VersionHistory");
        }

        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn)
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            modelBuilder.Entity("Core.EntityFramework.Entities.VersionHistory", b =>
                {
                    b.Property<string>("SerializedVersion")
                        .ValueGeneratedOnAdd()
                        .HasColumnName("Version");

                    // No column type is set here, so the provider's default mapping for
                    // DateTimeOffset applies.
                    b.Property<DateTimeOffset>("Applied");

                    b.HasKey("SerializedVersion");

                    b.ToTable("__VersionHistory");
                });
        }
    }
}
