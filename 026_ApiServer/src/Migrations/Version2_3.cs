/*
 * Extends the planner Systems table with two capability flags, an optional SecondaryId with its
 * own index and a SystemVirtualTypes child table, then rewrites the 'vmware' Platform value
 * according to each row's Type. Up makes the schema changes before the data updates. Down drops
 * what Up added and maps the split platform values back to 'vmware'.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace Api.Server.Migrations
{
    public partial class Version2_3 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-nullable with a false default, so rows that already exist get false instead of
            // failing the NOT NULL rule.
            migrationBuilder.AddColumn<bool>(
                name: "CapacityPlansSupported",
                schema: "planner",
                table: "Systems",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "PerformanceMonitorSupported",
                schema: "planner",
                table: "Systems",
                nullable: false,
                defaultValue: false);

            // Nullable, so existing rows keep null and need no default.
            migrationBuilder.AddColumn<string>(
                name: "SecondaryId",
                schema: "planner",
                table: "Systems",
                nullable: true);

            migrationBuilder.CreateTable(
                name: "SystemVirtualTypes",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    SystemId = table.Column<string>(nullable: false),
                    VirtualType = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SystemVirtualTypes", x => x.Id);
                    // A system can hold each virtual type only once; inserting the same (SystemId,
                    // VirtualType) pair twice is rejected.
                    table.UniqueConstraint("AK_SystemVirtualTypes_SystemId_VirtualType", x => new { x.SystemId, x.VirtualType });
                    // Deleting a row in Systems also deletes its virtual type rows.
                    table.ForeignKey(
                        name: "FK_SystemVirtualTypes_Systems_SystemId",
                        column: x => x.SystemId,
                        principalSchema: "planner",
                        principalTable: "Systems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateIndex(
                name: "IX_Systems_SecondaryId",
                schema: "planner",
                table: "Systems",
                column: "SecondaryId");

            // Only 'vmware' rows with Type 1 or Type 2 change; for example, a Type 3 row keeps
            // 'vmware'.
            migrationBuilder.Sql("UPDATE planner.\"Systems\" SET \"Platform\" = 'vmware_host' WHERE \"Type\" = 1 AND \"Platform\" = 'vmware'");
            migrationBuilder.Sql("UPDATE planner.\"Systems\" SET \"Platform\" = 'vmware_guest' WHERE \"Type\" = 2 AND \"Platform\" = 'vmware'");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The child table goes first, which also removes its foreign key to Systems.
            migrationBuilder.DropTable(
                name: "SystemVirtualTypes",
                schema: "planner");

            // The index is dropped before the SecondaryId column it covers.
            migrationBuilder.DropIndex(
                name: "IX_Systems_SecondaryId",
                schema: "planner",
                table: "Systems");

            migrationBuilder.DropColumn(
                name: "CapacityPlansSupported",
                schema: "planner",
                table: "Systems");

            migrationBuilder.DropColumn(
                name: "PerformanceMonitorSupported",
                schema: "planner",
                table: "Systems");

            migrationBuilder.DropColumn(
                name: "SecondaryId",
                schema: "planner",
                table: "Systems");

            // Each update is limited to its Type, so a Type 1 row holding 'vmware_guest' is left
            // unchanged.
            migrationBuilder.Sql("UPDATE planner.\"Systems\" SET \"Platform\" = 'vmware' WHERE \"Type\" = 1 AND \"Platform\" = 'vmware_host'");
            migrationBuilder.Sql("UPDATE planner.\"Systems\" SET \"Platform\" = 'vmware' WHERE \"Type\" = 2 AND \"Platform\" = 'vmware_guest'");
        }
    }
}
