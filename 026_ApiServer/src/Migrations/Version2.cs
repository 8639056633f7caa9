/*
 * Adds EC2 instance hardware data to the PostgreSQL planner schema: a key table, a definitions
 * table and a per-system profile table. It also adds a jsonb WorkloadAttributes column to
 * PredictionModelSystems. Up creates the key table first because the other two tables reference
 * it. It then builds indexes and links profiles to the SystemProfiles table. Down removes the same
 * objects in reverse dependency order. The partial Version2 class in the designer file supplies
 * the target model for this migration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Predictor.EntityFramework;

namespace Api.Server.Migrations
{
    public partial class Version2 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SerialColumn makes Id an auto-incrementing bigint, so inserts leave it unset and
            // PostgreSQL assigns it.
            migrationBuilder.CreateTable(
                name: "Ec2InstanceDefinitionKeys",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    Name = table.Column<string>(nullable: false),
                    Platform = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Ec2InstanceDefinitionKeys", x => x.Id);
                    // Alternate key: a Name can occur once per Platform, so the same name on two
                    // platforms gives two separate rows.
                    table.UniqueConstraint("AK_Ec2InstanceDefinitionKeys_Name_Platform", x => new { x.Name, x.Platform });
                });

            // Built-in and user-defined definitions share this table. UserDefined is the
            // discriminator mapped in the designer: false for Ec2InstanceDefinition and true for
            // UserDefinedEc2InstanceDefinition.
            migrationBuilder.CreateTable(
                name: "Ec2InstanceDefinitions",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    KeyId = table.Column<long>(nullable: false),
                    RelativePerformance = table.Column<decimal>(nullable: false),
                    SpeedUpFactors = table.Column<string>(type: "jsonb", nullable: true),
                    ThreadsPerCore = table.Column<int>(nullable: false),
                    TransferRate = table.Column<decimal>(nullable: false),
                    UserDefined = table.Column<bool>(nullable: false),
                    VCpus = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Ec2InstanceDefinitions", x => x.Id);
                    // Cascade: deleting a key row also deletes every definition that points at it.
                    table.ForeignKey(
                        name: "FK_Ec2InstanceDefinitions_Ec2InstanceDefinitionKeys_KeyId",
                        column: x => x.KeyId,
                        principalSchema: "planner",
                        principalTable: "Ec2InstanceDefinitionKeys",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "SystemEc2InstanceProfile",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    Ec2InstanceDefinitionId = table.Column<long>(nullable: true),
                    DiscoveredType = table.Column<string>(type: "jsonb", nullable: true),
                    SystemProfileId = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SystemEc2InstanceProfile", x => x.Id);
                    // SetNull depends on Ec2InstanceDefinitionId being nullable. Deleting a key
                    // keeps the profile row but clears its link.
                    table.ForeignKey(
                        name: "FK_SystemEc2InstanceProfile_Ec2InstanceDefinitionKeys_Ec2InstanceDefinitionId",
                        column: x => x.Ec2InstanceDefinitionId,
                        principalSchema: "planner",
                        principalTable: "Ec2InstanceDefinitionKeys",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Because UserDefined is part of this unique index, each key has at most two
            // definitions: one built-in and one user-defined.
            migrationBuilder.CreateIndex(
                name: "IX_Ec2InstanceDefinitions_KeyId_UserDefined",
                schema: "planner",
                table: "Ec2InstanceDefinitions",
                columns: new[] { "KeyId", "UserDefined" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_SystemEc2InstanceProfile_Ec2InstanceDefinitionId",
                schema: "planner",
                table: "SystemEc2InstanceProfile",
                column: "Ec2InstanceDefinitionId");

            // Unique, so each system profile has at most one EC2 instance profile, matching the
            // one-to-one mapping in the designer.
            migrationBuilder.CreateIndex(
                name: "IX_SystemEc2InstanceProfile_SystemProfileId",
                schema: "planner",
                table: "SystemEc2InstanceProfile",
                column: "SystemProfileId",
                unique: true);

            // Added after the table because SystemProfiles is not created here and must already
            // exist. Deleting a system profile deletes its EC2 profile.
            migrationBuilder.AddForeignKey(
                name: "FK_SystemEc2InstanceProfile_SystemProfiles_SystemProfileId",
                schema: "planner",
                table: "SystemEc2InstanceProfile",
                column: "SystemProfileId",
                principalSchema: "planner",
                principalTable: "SystemProfiles",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Nullable, so existing PredictionModelSystems rows need no value when the column is
            // added.
            migrationBuilder.AddColumn<string>(
                name: "WorkloadAttributes",
                schema: "planner",
                table: "PredictionModelSystems",
                type: "jsonb",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any workload attributes stored in this column are lost when it is dropped.
            migrationBuilder.DropColumn(
                name: "WorkloadAttributes",
                schema: "planner",
                table: "PredictionModelSystems");

            // Both tables that reference Ec2InstanceDefinitionKeys are dropped first. Dropping the
            // key table earlier would fail on their foreign keys.
            migrationBuilder.DropTable(
                name: "Ec2InstanceDefinitions",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "SystemEc2InstanceProfile",
                schema: "planner");

            migrationBuilder.DropTable(
                name: "Ec2InstanceDefinitionKeys",
                schema: "planner");
        }
    }
}
