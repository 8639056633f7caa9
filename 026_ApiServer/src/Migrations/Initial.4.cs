/*
 * Defines an Entity Framework Core migration for PostgreSQL, through the Npgsql provider, that
 * adds five tables to the "planner" schema. Up creates them in an order that lets each foreign key
 * find its target: WorkloadBreakdowns before WorkloadResources. Down drops the same tables,
 * dropping the referencing table before the one it points to. The WorkloadSteps table must already
 * exist in "planner" when Up runs, because WorkloadBreakdowns references it.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Predictor.EntityFramework;

namespace Api.Server.Migrations
{
    [DbContext(typeof(PredictorContext))]
    [Migration("20180223154020_Initial")]
    public partial class Initial : Migration
    {
        /// <summary>
        /// The "Npgsql:ValueGeneratedOnAdd" annotation makes the database generate Id on insert.
        /// Only ModelAliases, OutOfBounds and ProfileAliases carry it.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "ModelAliases",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGeneratedOnAdd", true),
                    Alias = table.Column<string>(nullable: true),
                    ModelId = table.Column<int>(nullable: false),
                    ProfileAlias = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ModelAliases", x => x.Id);
                    // Alias and ProfileAlias are nullable, and PostgreSQL treats NULLs as distinct
                    // in a unique constraint. So two rows (1, null, "p") do not collide, while two
                    // rows (1, "a", "p") do.
                    table.UniqueConstraint("AK_ModelAliases_ModelId_Alias_ProfileAlias", x => new { x.ModelId, x.Alias, x.ProfileAlias });
                });

            // Has no foreign keys, so ModelId and BreachingObjectId are not checked against any
            // table. The maxLength 128 columns become required varchar(128). ComponentData is
            // stored as jsonb, and Description as unbounded text.
            migrationBuilder.CreateTable(
                name: "OutOfBounds",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGeneratedOnAdd", true),
                    BreachingObjectComponent = table.Column<int>(nullable: false),
                    BreachingObjectId = table.Column<int>(nullable: true),
                    BreachingObjectType = table.Column<int>(nullable: false),
                    BreachingPropertyName = table.Column<string>(maxLength: 128, nullable: false),
                    BreachingPropertyValue = table.Column<double>(nullable: false),
                    ComponentData = table.Column<string>(type: "jsonb", nullable: true),
                    DateCreated = table.Column<DateTime>(nullable: false),
                    DateModified = table.Column<DateTime>(nullable: false),
                    Description = table.Column<string>(type: "text", nullable: true),
                    DisplayInfo = table.Column<string>(nullable: true),
                    ModelId = table.Column<int>(nullable: false),
                    Name = table.Column<string>(maxLength: 128, nullable: false),
                    OutOfBoundAlias = table.Column<string>(maxLength: 128, nullable: false),
                    ThresholdName = table.Column<string>(maxLength: 128, nullable: false),
                    ThresholdValue = table.Column<double>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OutOfBounds", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "ProfileAliases",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGeneratedOnAdd", true),
                    Alias = table.Column<string>(nullable: true),
                    ModelId = table.Column<int>(nullable: false),
                    ProfileId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ProfileAliases", x => x.Id);
                    // One alias per model. As with ModelAliases, rows with a null Alias are not
                    // treated as duplicates.
                    table.UniqueConstraint("AK_ProfileAliases_ModelId_Alias", x => new { x.ModelId, x.Alias });
                });

            // Id has no value-generation annotation here, so inserts must supply it.
            migrationBuilder.CreateTable(
                name: "WorkloadBreakdowns",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false),
                    BreakdownType = table.Column<int>(nullable: false),
                    WorkloadStepId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkloadBreakdowns", x => x.Id);
                    // This alternate key makes (WorkloadStepId, BreakdownType) unique. It is the
                    // target of the WorkloadResources foreign key below, which could not reference
                    // these columns without a unique constraint.
                    table.UniqueConstraint("AK_WorkloadBreakdowns_WorkloadStepId_BreakdownType", x => new { x.WorkloadStepId, x.BreakdownType });
                    // Cascade delete: removing a WorkloadSteps row deletes its breakdowns. That
                    // delete then cascades again into WorkloadResources.
                    table.ForeignKey(
                        name: "FK_WorkloadBreakdowns_WorkloadSteps_WorkloadStepId",
                        column: x => x.WorkloadStepId,
                        principalSchema: "planner",
                        principalTable: "WorkloadSteps",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "WorkloadResources",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false),
                    IoBreakdownId = table.Column<int>(nullable: false),
                    IoBreakdownType = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkloadResources", x => x.Id);
                    // The composite key points at the alternate key, not at the breakdown's Id.
                    // For example, a resource with IoBreakdownId 7 and IoBreakdownType 2 refers to
                    // the breakdown whose WorkloadStepId is 7 and BreakdownType is 2.
                    table.ForeignKey(
                        name: "FK_WorkloadResources_WorkloadBreakdowns_IoBreakdownId_IoBreakdownType",
                        columns: x => new { x.IoBreakdownId, x.IoBreakdownType },
                        principalSchema: "planner",
                        principalTable: "WorkloadBreakdowns",
                        principalColumns: new[] { "WorkloadStepId", "BreakdownType" },
                        onDelete: ReferentialAction.Cascade);
                });

            // PostgreSQL does not index referencing columns on its own. This index supports
            // lookups and cascading deletes from WorkloadBreakdowns into WorkloadResources.
            migrationBuilder.CreateIndex(
                name: "IX_WorkloadResources_IoBreakdownId_IoBreakdownType",
                schema: "planner",
                table: "WorkloadResources",
                columns: new[] { "IoBreakdownId", "IoBreakdownType" });
        }

        /// <summary>
        /// Undoes Up by dropping all five tables. The shared schema and WorkloadSteps stay in
        /// place.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "ModelAliases",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "OutOfBounds",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "ProfileAliases",
                schema: "planner");

            // WorkloadResources must be dropped before WorkloadBreakdowns. Its foreign key depends
            // on that table's alternate key and would otherwise block the drop.
            migrationBuilder.DropTable(
                name: "WorkloadResources",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "WorkloadBreakdowns",
                schema: "planner");
        }
    }
}
