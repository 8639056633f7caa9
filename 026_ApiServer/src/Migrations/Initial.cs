/*
 * Reverts the initial database schema when this migration is rolled back. On PostgreSQL it first
 * removes the custom triggers and their trigger functions with raw SQL, then drops every table in
 * the planner schema one by one. On any other provider only the table drops run. The drop sequence
 * is fixed, so a table added to the schema needs a matching drop placed where nothing still
 * depends on it.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Extensions.EntityFramework;

namespace Api.Server.Migrations
{
    public partial class Initial : Migration
    {
        /// <summary>
        /// Runs when the migration is reverted. The order of operations here is significant:
        /// trigger functions go first, then tables from the most dependent toward the core ones,
        /// ending with Plans.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Triggers and plpgsql functions exist only on PostgreSQL, so the raw SQL is skipped
            // on other providers; issuing it elsewhere would fail.
            if (ActiveProvider.IsPostgreSql())
            {
                // Each statement drops the trigger before its function because PostgreSQL refuses
                // to drop a function that a trigger still uses, unless CASCADE is given. Unquoted
                // trigger and function names are folded to lowercase, while the quoted table names
                // keep their exact case.
                migrationBuilder.Sql("DROP TRIGGER ControllerDefinitionKeys ON planner.\"ControllerDefinitions\"; DROP FUNCTION planner.DeleteControllerDefinitionKeys();");
                migrationBuilder.Sql("DROP TRIGGER CpuDefinitionKeys ON planner.\"CpuDefinitions\"; DROP FUNCTION planner.DeleteCpuDefinitionKeys();");
                migrationBuilder.Sql("DROP TRIGGER DiskDefinitionKeys ON planner.\"DiskDefinitions\"; DROP FUNCTION planner.DeleteDiskDefinitionKeys();");
                // Unlike the three definition triggers above, these two trigger names match their
                // function names, so both halves of each statement name the same identifier.
                migrationBuilder.Sql("DROP TRIGGER DeletePlanSystems ON planner.\"PredictionModelSystems\"; DROP FUNCTION planner.DeletePlanSystems();");
                migrationBuilder.Sql("DROP TRIGGER DeletePlanResultSystems ON planner.\"SystemResults\"; DROP FUNCTION planner.DeletePlanResultSystems();");
            }

            // Table drops start here. Keep each table ahead of any table it references, since a
            // drop can fail while a foreign key still points at the target.
            migrationBuilder.DropTable(
                name: "DataSources",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "ControllerDefinitions",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "CpuDefinitions",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "DiskDefinitions",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "MetricMappings",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "PredictionModelSystems",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "SystemControllerProfile",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "SystemCpuProfile",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "SystemDiskProfile",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "CpuStepResults",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "IoSteps",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "AdviceDisk",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "WorkloadResources",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "Settings",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "SystemModelInputs",
                schema: "planner");
            migrationBuilder.DropTable(
                name: "Groups",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "Metrics",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "PredictionModels",
                schema: "planner");

            // The three key tables are dropped only after the definition tables and their triggers
            // above have been removed.
            migrationBuilder.DropTable(
                name: "ControllerDefinitionKeys",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "CpuDefinitionKeys",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "DiskDefinitionKeys",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "SystemProfiles",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "CpuSteps",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "IoResults",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "Advice",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "WorkloadBreakdowns",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "PredictionSystemKeys",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "CpuResults",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "WorkloadSteps",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "WorkloadResults",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "SystemResults",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "PredictionResults",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "Systems",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "Predictions",
                schema: "planner");

            // Plans is dropped last, after Predictions and Systems; any new table tied to it must
            // be dropped above this line.
            migrationBuilder.DropTable(
                name: "Plans",
                schema: "planner");
        }
    }
}
