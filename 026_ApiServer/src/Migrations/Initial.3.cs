/*
 * Sets up the initial database schema for PredictorContext: Up creates four tables in order
 * through EF Core's MigrationBuilder. Operations run in the order written, so DiskDefinitionKeys
 * is created before SystemDefinitionPredictions, which holds a foreign key to it. The
 * planner.Systems, planner.CpuDefinitionKeys and SystemDefinitionKeys tables are referenced but
 * not created here, so they must already exist when this runs. Every foreign key uses Restrict.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using System;

namespace Api.Server.Migrations
{
    [DbContext(typeof(Predictor.EntityFramework.PredictorContext))]
    [Migration("20180223154020_Initial")]
    public partial class Initial : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "DiskDefinitionKeys",
                columns: table => new
                {
                    Id = table.Column<Guid>(nullable: false),
                    Name = table.Column<string>(nullable: true),
                    Platform = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DiskDefinitionKeys", x => x.Id);
                    // The alternate key covers the Name and Platform pair, so one name can appear
                    // on two platforms as two rows, but a repeated pair is rejected. Both columns
                    // are nullable, and PostgreSQL unique constraints treat NULLs as distinct, so
                    // pairs that contain a null never collide.
                    table.UniqueConstraint("AK_DiskDefinitionKeys_Name_Platform", x => new { x.Name, x.Platform });
                });

            // Unlike the other tables, the key here is an integer rather than a Guid.
            migrationBuilder.CreateTable(
                name: "PredictionSystemKeys",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    EndTime = table.Column<DateTimeOffset>(nullable: false),
                    StartTime = table.Column<DateTimeOffset>(nullable: false),
                    SystemId = table.Column<Guid>(nullable: false),
                    WorkloadSet = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    // With identity-by-default, PostgreSQL assigns Id when an insert omits it, but
                    // an explicit Id is still accepted.
                    table.PrimaryKey("PK_PredictionSystemKeys", x => x.Id);
                    // A system can have only one key per workload set and exact time window;
                    // inserting the same four values again fails, while the same window with
                    // another workload set is allowed.
                    table.UniqueConstraint("AK_PredictionSystemKeys_SystemId_WorkloadSet_StartTime_EndTime", x => new { x.SystemId, x.WorkloadSet, x.StartTime, x.EndTime });
                    // Restrict means deleting a planner.Systems row fails while any prediction key
                    // still points at it.
                    table.ForeignKey(
                        name: "FK_PredictionSystemKeys_Systems_SystemId",
                        column: x => x.SystemId,
                        principalSchema: "planner",
                        principalTable: "Systems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });
            // Each row links one CPU, one disk and one system definition key, and all three
            // columns are non-nullable, so every link is required.
            _ = migrationBuilder.CreateTable(
                            name: "SystemDefinitionPredictions",
                            columns: table => new
                            {
                                Id = table.Column<Guid>(nullable: false)
                        .Annotation("Npgsql:ValueGeneratedOnAdd", true),
                                CpuDefinitionKeyId = table.Column<Guid>(nullable: false),
                                DiskDefinitionKeyId = table.Column<Guid>(nullable: false),
                                SystemDefinitionKeyId = table.Column<Guid>(nullable: false)
                            },
                            constraints: table =>
                            {
                                table.PrimaryKey("PK_SystemDefinitionPredictions", x => x.Id);
                                // Only this reference names the planner schema explicitly; the two
                                // below give no principalSchema.
                                table.ForeignKey(
                                    name: "FK_SystemDefinitionPredictions_CpuDefinitionKeys_CpuDefinitionKeyId",
                                    column: x => x.CpuDefinitionKeyId,
                                    principalSchema: "planner",
                                    principalTable: "CpuDefinitionKeys",
                                    principalColumn: "Id",
                                    onDelete: ReferentialAction.Restrict);
                                // This points at the DiskDefinitionKeys table created first in Up,
                                // which is why that table must come earlier.
                                _ = table.ForeignKey(
                                    name: "FK_SystemDefinitionPredictions_DiskDefinitionKeys_DiskDefinitionKeyId",
                                    column: x => x.DiskDefinitionKeyId,
                                    principalTable: "DiskDefinitionKeys",
                                    principalColumn: "Id",
                                    onDelete: ReferentialAction.Restrict);
                                // As with the other links, a referenced system definition key
                                // cannot be deleted while a prediction row still uses it.
                                table.ForeignKey(
                                    name: "FK_SystemDefinitionPredictions_SystemDefinitionKeys_SystemDefinitionKeyId",
                                    column: x => x.SystemDefinitionKeyId,
                                    principalTable: "SystemDefinitionKeys",
                                    principalColumn: "Id",
                                    onDelete: ReferentialAction.Restrict);
                            });

            migrationBuilder.CreateTable(
                            name: "Settings",
                            columns: table => new
                            {
                                Value = table.Column<string>(nullable: true),
                                Type = table.Column<string>(nullable: false),
                                Name = table.Column<string>(nullable: false)
                            },
                            constraints: table =>
                            {
                                // The composite key lets one setting name recur under different
                                // types, such as the same name under two types giving two rows.
                                // Only Value may be null.
                                table.PrimaryKey("PK_Settings", x => new { x.Type, x.Name });
                            });
        }
    }
}
