/*
 * Moves the planner schema forward and back between two model versions. Up renames three instance
 * definition tables and one column, then adds two integer columns with defaults. It then creates
 * the JobSystemDatas table, whose nullable SystemId points at Systems. Down runs the same steps in
 * reverse order and names the tables by their new names until it renames them back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Predictor.EntityFramework;

namespace Api.Server.Migrations
{
    /// <summary>
    /// Brings the schema of Version2_5 to the model the stores use now: cloud instance definitions
    /// under their present names, the status of a plan, the growth type of a demand, and the
    /// systems of a job.
    /// </summary>
    [DbContext(typeof(PredictorContext))]
    [Migration("20261213000000_Version2_6")]
    public partial class Version2_6 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Renames keep the existing rows and keys, where a drop and a create would lose them.
            migrationBuilder.RenameTable(name: "Ec2InstanceDefinitionKeys", schema: "planner", newName: "InstanceDefinitionKeys", newSchema: "planner");
            migrationBuilder.RenameTable(name: "Ec2InstanceDefinitions", schema: "planner", newName: "InstanceDefinitions", newSchema: "planner");
            migrationBuilder.RenameTable(name: "SystemEc2InstanceProfile", schema: "planner", newName: "SystemInstanceProfile", newSchema: "planner");
            // The table is named by its new name, so this must run after the rename of
            // SystemEc2InstanceProfile above; run before it, no table of that name would exist.
            migrationBuilder.RenameColumn(name: "Ec2InstanceDefinitionId", schema: "planner", table: "SystemInstanceProfile", newName: "InstanceDefinitionId");

            // Unknown (3) and PerStepCompound (0), the defaults the model gives.
            migrationBuilder.AddColumn<int>(name: "Status", schema: "planner", table: "Plans", type: "integer", nullable: false, defaultValue: 3);
            // Both columns are non-nullable, so the default is what every existing row receives:
            // each old plan gets 3 and each old demand gets 0.
            migrationBuilder.AddColumn<int>(name: "GrowthType", schema: "planner", table: "Demands", type: "integer", nullable: false, defaultValue: 0);

            // Only SystemId gets a foreign key; JobId is a plain required integer, and SystemId
            // may be null for a row tied to no system.
            migrationBuilder.CreateTable(
                name: "JobSystemDatas",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    JobId = table.Column<int>(type: "integer", nullable: false),
                    SystemId = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_JobSystemDatas", x => x.Id);
                    table.ForeignKey(
                        name: "FK_JobSystemDatas_Systems_SystemId",
                        column: x => x.SystemId,
                        principalSchema: "planner",
                        principalTable: "Systems",
                        principalColumn: "Id");
                });

            // Indexes the foreign key column so lookups of a system's job rows don't scan the
            // whole table.
            migrationBuilder.CreateIndex(name: "IX_JobSystemDatas_SystemId", schema: "planner", table: "JobSystemDatas", column: "SystemId");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table and the two columns discards their data, so a later Up starts
            // them empty or at their defaults again.
            migrationBuilder.DropTable(name: "JobSystemDatas", schema: "planner");
            migrationBuilder.DropColumn(name: "GrowthType", schema: "planner", table: "Demands");
            migrationBuilder.DropColumn(name: "Status", schema: "planner", table: "Plans");
            // The column is renamed while the table still has its new name, so this must come
            // before the table rename below.
            migrationBuilder.RenameColumn(name: "InstanceDefinitionId", schema: "planner", table: "SystemInstanceProfile", newName: "Ec2InstanceDefinitionId");
            migrationBuilder.RenameTable(name: "SystemInstanceProfile", schema: "planner", newName: "SystemEc2InstanceProfile", newSchema: "planner");
            migrationBuilder.RenameTable(name: "InstanceDefinitions", schema: "planner", newName: "Ec2InstanceDefinitions", newSchema: "planner");
            migrationBuilder.RenameTable(name: "InstanceDefinitionKeys", schema: "planner", newName: "Ec2InstanceDefinitionKeys", newSchema: "planner");
        }
    }
}
