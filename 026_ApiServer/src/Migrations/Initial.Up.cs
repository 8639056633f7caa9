/*
 * Builds the whole planner schema in one pass. The schema itself comes first. Next come the tables
 * that reference nothing: definition keys, data sources, groups, metrics, plans, settings and
 * systems. Each dependent table follows the table its foreign keys point at, and all secondary
 * indexes come last. Foreign keys are declared inside each CreateTable, so moving a table above
 * its principal makes the statement fail. Deleting a Plan cascades through predictions, their
 * models and results, down to steps, advice and workload resources. References to Systems from
 * prediction keys and system results have no delete action, so they block removing a referenced
 * system.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

namespace Api.Server.Migrations
{
    public partial class Initial
    {
        /// <summary>
        /// Creates the schema of the target model in Initial.Designer.cs: every type of a hierarchy
        /// in its base type's table, and jsonb for the columns the model marks so.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Must run before any table is created, because every CreateTable and CreateIndex
            // below names the planner schema. EnsureSchema leaves an existing schema in place.
            migrationBuilder.EnsureSchema(
                name: "planner");

            // Holds the identity of a controller definition apart from its values. The serial
            // bigint Id is what other rows reference, and Name with the integer Platform is the
            // natural key. ControllerDefinitions and SystemControllerProfile both point here by
            // Id.
            migrationBuilder.CreateTable(
                name: "ControllerDefinitionKeys",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Platform = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Id values come from a PostgreSQL sequence. A row inserted with an explicit
                    // Id does not advance the sequence, so a later default Id can collide with it.
                    table.PrimaryKey("PK_ControllerDefinitionKeys", x => x.Id);
                    // An alternate key: PostgreSQL rejects a second row with the same Name and
                    // Platform pair, so a name may appear once on each platform. For example,
                    // ("ctl", 1) and ("ctl", 2) both fit, but a second ("ctl", 1) fails.
                    table.UniqueConstraint("AK_ControllerDefinitionKeys_Name_Platform", x => new { x.Name, x.Platform });
                });

            // CPU keys add the core, thread and clock counts to the name and platform, so one
            // model name can exist in several shapes.
            migrationBuilder.CreateTable(
                name: "CpuDefinitionKeys",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    Cores = table.Column<int>(type: "integer", nullable: false),
                    MHz = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Platform = table.Column<int>(type: "integer", nullable: false),
                    Threads = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CpuDefinitionKeys", x => x.Id);
                    // All five columns together must be unique. A CPU named X on platform 1 with 8
                    // cores, 16 threads and 2400 MHz may sit beside the same CPU with 16 cores,
                    // but not beside an exact copy.
                    table.UniqueConstraint("AK_CpuDefinitionKeys_Name_Platform_Cores_Threads_MHz", x => new { x.Name, x.Platform, x.Cores, x.Threads, x.MHz });
                });

            // Name is limited to 256 characters by its varchar type, while NormalizedName is
            // unbounded, nullable text. The unique NameIndex created later sits on NormalizedName,
            // not on Name. Properties is stored as jsonb.
            migrationBuilder.CreateTable(
                name: "DataSources",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", maxLength: 256, nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    Module = table.Column<string>(type: "text", nullable: true),
                    Name = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    NormalizedName = table.Column<string>(type: "text", nullable: true),
                    Properties = table.Column<string>(type: "jsonb", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DataSources", x => x.Id);
                });

            // Disk keys use the same name-and-platform pair as controller keys. DiskDefinitions
            // and SystemDiskProfile refer to them by Id.
            migrationBuilder.CreateTable(
                name: "DiskDefinitionKeys",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Platform = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DiskDefinitionKeys", x => x.Id);
                    table.UniqueConstraint("AK_DiskDefinitionKeys_Name_Platform", x => new { x.Name, x.Platform });
                });

            // Groups, like Metrics below, has a text Id with no generation strategy, so the
            // application must supply each Id. Name is nullable, and it is only indexed, not
            // unique.
            migrationBuilder.CreateTable(
                name: "Groups",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Groups", x => x.Id);
                });

            // MetricMappings points here by MetricId with cascade delete, so removing a metric
            // removes every mapping of it in every group.
            migrationBuilder.CreateTable(
                name: "Metrics",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Metrics", x => x.Id);
                });

            // A plan keeps its systems, baseline systems, events and steps as jsonb documents in
            // its own row rather than in child tables. The database checks only that these
            // documents are valid JSON, not their shape. Both timestamps are required.
            migrationBuilder.CreateTable(
                name: "Plans",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    CreatedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    CreatedBy = table.Column<string>(type: "text", nullable: true),
                    Description = table.Column<string>(type: "text", nullable: true),
                    ModifiedAt = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    ModifiedBy = table.Column<string>(type: "text", nullable: true),
                    Name = table.Column<string>(type: "text", nullable: true),
                    BaselineSystems = table.Column<string>(type: "jsonb", nullable: true),
                    Events = table.Column<string>(type: "jsonb", nullable: true),
                    Steps = table.Column<string>(type: "jsonb", nullable: true),
                    Systems = table.Column<string>(type: "jsonb", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Plans", x => x.Id);
                });

            // Settings have no surrogate Id: a row is found by its integer Type and its Name
            // together. The same Name may therefore be stored once under each Type, and Value may
            // be null.
            migrationBuilder.CreateTable(
                name: "Settings",
                schema: "planner",
                columns: table => new
                {
                    Type = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Value = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Settings", x => new { x.Type, x.Name });
                });

            // Systems keeps every system type in one table, and the required integer Discriminator
            // tells which type each row is. Id is text supplied by the caller, not generated. If
            // Type holds the SystemType enum as its integer value, reordering that enum changes
            // the meaning of existing rows.
            migrationBuilder.CreateTable(
                name: "Systems",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Discriminator = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    NormalizedName = table.Column<string>(type: "text", nullable: true),
                    Platform = table.Column<string>(type: "text", nullable: true),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    Created = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true),
                    LastModified = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    // Created and LastModified are nullable here, so a row may exist without them.
                    table.PrimaryKey("PK_Systems", x => x.Id);
                });

            // Each definition hangs off one ControllerDefinitionKeys row by KeyId, and deleting
            // the key deletes its definitions through the cascade. A unique index on KeyId and
            // UserDefined is created later. With it, a key has at most two definitions: one with
            // UserDefined false and one with it true.
            migrationBuilder.CreateTable(
                name: "ControllerDefinitions",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    KeyId = table.Column<long>(type: "bigint", nullable: false),
                    Overhead = table.Column<decimal>(type: "numeric", nullable: false),
                    TransferRate = table.Column<decimal>(type: "numeric", nullable: false),
                    UserDefined = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ControllerDefinitions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_ControllerDefinitions_ControllerDefinitionKeys_KeyId",
                        column: x => x.KeyId,
                        principalSchema: "planner",
                        principalTable: "ControllerDefinitionKeys",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // CPU definitions follow the controller pattern: each is keyed by a CpuDefinitionKeys
            // row and deleted with it. SpeedUpFactors is a jsonb document rather than a table of
            // its own.
            migrationBuilder.CreateTable(
                name: "CpuDefinitions",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    KeyId = table.Column<long>(type: "bigint", nullable: false),
                    RelativePerformance = table.Column<decimal>(type: "numeric", nullable: false),
                    SpeedUpFactors = table.Column<string>(type: "jsonb", nullable: true),
                    UserDefined = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CpuDefinitions", x => x.Id);
                    // Cascade: deleting a CPU key removes both of its definitions. Profiles that
                    // point at the key are handled separately, by SetNull.
                    table.ForeignKey(
                        name: "FK_CpuDefinitions_CpuDefinitionKeys_KeyId",
                        column: x => x.KeyId,
                        principalSchema: "planner",
                        principalTable: "CpuDefinitionKeys",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Disk definitions follow the same key-and-UserDefined pattern. CacheHitRate, Rpm,
            // Slip and UserChangeCache are nullable, while SeekTime, TransferRate and Type are
            // required.
            migrationBuilder.CreateTable(
                name: "DiskDefinitions",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    KeyId = table.Column<long>(type: "bigint", nullable: false),
                    CacheHitRate = table.Column<decimal>(type: "numeric", nullable: true),
                    Rpm = table.Column<decimal>(type: "numeric", nullable: true),
                    SeekTime = table.Column<decimal>(type: "numeric", nullable: false),
                    Slip = table.Column<bool>(type: "boolean", nullable: true),
                    TransferRate = table.Column<decimal>(type: "numeric", nullable: false),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    UserChangeCache = table.Column<bool>(type: "boolean", nullable: true),
                    UserDefined = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DiskDefinitions", x => x.Id);
                    table.ForeignKey(
                        name: "FK_DiskDefinitions_DiskDefinitionKeys_KeyId",
                        column: x => x.KeyId,
                        principalSchema: "planner",
                        principalTable: "DiskDefinitionKeys",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Maps a metric into a group. Each row must name an existing group and an existing
            // metric, and it disappears when either of them is deleted.
            migrationBuilder.CreateTable(
                name: "MetricMappings",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    GroupId = table.Column<string>(type: "text", nullable: false),
                    MetricId = table.Column<string>(type: "text", nullable: false),
                    Category = table.Column<string>(type: "text", nullable: false),
                    Path = table.Column<string>(type: "text", nullable: false),
                    Type = table.Column<int>(type: "integer", nullable: false),
                    View = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MetricMappings", x => x.Id);
                    // Within a group, a metric can be mapped once per integer Type. If Type holds
                    // MetricType, whose aliases share values, a Sample (0) mapping and an
                    // Aggregated (1) mapping of one metric can coexist in a group. The key leads
                    // with GroupId, which is why only MetricId gets an index of its own later.
                    table.UniqueConstraint("AK_MetricMappings_GroupId_MetricId_Type", x => new { x.GroupId, x.MetricId, x.Type });
                    table.ForeignKey(
                        name: "FK_MetricMappings_Groups_GroupId",
                        column: x => x.GroupId,
                        principalSchema: "planner",
                        principalTable: "Groups",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // The second cascade: a mapping is removed when its metric is deleted, just as
                    // it is when its group is deleted.
                    table.ForeignKey(
                        name: "FK_MetricMappings_Metrics_MetricId",
                        column: x => x.MetricId,
                        principalSchema: "planner",
                        principalTable: "Metrics",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A prediction belongs to one plan and is removed with it. JobId is a nullable integer
            // with no foreign key, so nothing here checks it against another table; it is only
            // indexed for lookup.
            migrationBuilder.CreateTable(
                name: "Predictions",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    JobId = table.Column<int>(type: "integer", nullable: true),
                    PlanId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Predictions", x => x.Id);
                    // Deleting a plan starts the cascade that removes its predictions and, through
                    // them, models, results and every result table below.
                    table.ForeignKey(
                        name: "FK_Predictions_Plans_PlanId",
                        column: x => x.PlanId,
                        principalSchema: "planner",
                        principalTable: "Plans",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Identifies one system's input for a prediction by system, workload set name and time
            // range. Prediction models share these keys through PredictionModelSystems, and
            // SystemModelInputs stores one input per key.
            migrationBuilder.CreateTable(
                name: "PredictionSystemKeys",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<long>(type: "bigint", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    SystemId = table.Column<string>(type: "text", nullable: false),
                    EndTime = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    StartTime = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: false),
                    WorkloadSet = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PredictionSystemKeys", x => x.Id);
                    // Allows one key per combination. The same system and workload set over a
                    // different StartTime or EndTime make a new key, while repeating all four
                    // values is rejected.
                    table.UniqueConstraint("AK_PredictionSystemKeys_SystemId_WorkloadSet_StartTime_EndTime", x => new { x.SystemId, x.WorkloadSet, x.StartTime, x.EndTime });
                    // No onDelete is given, which MigrationBuilder treats as no action. A system
                    // therefore cannot be deleted while any prediction key refers to it.
                    table.ForeignKey(
                        name: "FK_PredictionSystemKeys_Systems_SystemId",
                        column: x => x.SystemId,
                        principalSchema: "planner",
                        principalTable: "Systems",
                        principalColumn: "Id");
                });

            // Holds the hardware profile of a system. Through further cascades, it owns its
            // controller, CPU and disk profiles. SystemId is nullable.
            migrationBuilder.CreateTable(
                name: "SystemProfiles",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    SystemId = table.Column<string>(type: "text", nullable: true),
                    LastModified = table.Column<DateTimeOffset>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SystemProfiles", x => x.Id);
                    // Deleting a system deletes its profile and that profile's child rows. This
                    // succeeds only when no prediction key or system result still blocks the
                    // delete.
                    table.ForeignKey(
                        name: "FK_SystemProfiles_Systems_SystemId",
                        column: x => x.SystemId,
                        principalSchema: "planner",
                        principalTable: "Systems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A prediction's model, kept to one per prediction by the unique index on
            // PredictionId. Steps is stored as jsonb, and StepLabel is free text.
            migrationBuilder.CreateTable(
                name: "PredictionModels",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    PredictionId = table.Column<int>(type: "integer", nullable: false),
                    Steps = table.Column<string>(type: "jsonb", nullable: true),
                    StepLabel = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PredictionModels", x => x.Id);
                    table.ForeignKey(
                        name: "FK_PredictionModels_Predictions_PredictionId",
                        column: x => x.PredictionId,
                        principalSchema: "planner",
                        principalTable: "Predictions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A prediction's outcome, also kept to one per prediction by a unique index, and the
            // root of the result tree below. Status and FailureStep are free text, and TotalSteps
            // is nullable.
            migrationBuilder.CreateTable(
                name: "PredictionResults",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    FailureReason = table.Column<string>(type: "text", nullable: true),
                    FailureStep = table.Column<string>(type: "text", nullable: true),
                    PredictionId = table.Column<int>(type: "integer", nullable: false),
                    Status = table.Column<string>(type: "text", nullable: true),
                    TotalSteps = table.Column<int>(type: "integer", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PredictionResults", x => x.Id);
                    table.ForeignKey(
                        name: "FK_PredictionResults_Predictions_PredictionId",
                        column: x => x.PredictionId,
                        principalSchema: "planner",
                        principalTable: "Predictions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // KeyId is both the primary key and the foreign key, so each prediction system key has
            // at most one model input, stored as jsonb.
            migrationBuilder.CreateTable(
                name: "SystemModelInputs",
                schema: "planner",
                columns: table => new
                {
                    KeyId = table.Column<long>(type: "bigint", nullable: false),
                    ModelInput = table.Column<string>(type: "jsonb", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SystemModelInputs", x => x.KeyId);
                    // No delete action: an input row must be removed before its
                    // PredictionSystemKeys row can be deleted.
                    table.ForeignKey(
                        name: "FK_SystemModelInputs_PredictionSystemKeys_KeyId",
                        column: x => x.KeyId,
                        principalSchema: "planner",
                        principalTable: "PredictionSystemKeys",
                        principalColumn: "Id");
                });

            // Links a system profile, by name, to a controller key. ControllerDefinitionId points
            // at ControllerDefinitionKeys, not at ControllerDefinitions. Servers is a required
            // count, and DiscoveredType is jsonb.
            migrationBuilder.CreateTable(
                name: "SystemControllerProfile",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    ControllerDefinitionId = table.Column<long>(type: "bigint", nullable: true),
                    Name = table.Column<string>(type: "text", nullable: true),
                    DiscoveredType = table.Column<string>(type: "jsonb", nullable: true),
                    Servers = table.Column<int>(type: "integer", nullable: false),
                    SystemProfileId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SystemControllerProfile", x => x.Id);
                    // Deleting the key sets ControllerDefinitionId to null and keeps the profile
                    // row. Deleting the system profile deletes the row.
                    table.ForeignKey(
                        name: "FK_SystemControllerProfile_ControllerDefinitionKeys_ControllerDefinitionId",
                        column: x => x.ControllerDefinitionId,
                        principalSchema: "planner",
                        principalTable: "ControllerDefinitionKeys",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_SystemControllerProfile_SystemProfiles_SystemProfileId",
                        column: x => x.SystemProfileId,
                        principalSchema: "planner",
                        principalTable: "SystemProfiles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // A system profile's CPU profile. The unique index on SystemProfileId allows one per
            // profile, whereas controller and disk profiles are unique per profile and Name.
            migrationBuilder.CreateTable(
                name: "SystemCpuProfile",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    CpuDefinitionId = table.Column<long>(type: "bigint", nullable: true),
                    DiscoveredType = table.Column<string>(type: "jsonb", nullable: true),
                    SystemProfileId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SystemCpuProfile", x => x.Id);
                    // As with controllers, deleting a CPU key sets CpuDefinitionId to null and
                    // leaves this profile in place.
                    table.ForeignKey(
                        name: "FK_SystemCpuProfile_CpuDefinitionKeys_CpuDefinitionId",
                        column: x => x.CpuDefinitionId,
                        principalSchema: "planner",
                        principalTable: "CpuDefinitionKeys",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_SystemCpuProfile_SystemProfiles_SystemProfileId",
                        column: x => x.SystemProfileId,
                        principalSchema: "planner",
                        principalTable: "SystemProfiles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The disk counterpart of SystemControllerProfile: its link to a disk key may be set
            // to null, and it is unique per system profile and Name.
            migrationBuilder.CreateTable(
                name: "SystemDiskProfile",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    DiskDefinitionId = table.Column<long>(type: "bigint", nullable: true),
                    Name = table.Column<string>(type: "text", nullable: true),
                    DiscoveredType = table.Column<string>(type: "jsonb", nullable: true),
                    Servers = table.Column<int>(type: "integer", nullable: false),
                    SystemProfileId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SystemDiskProfile", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SystemDiskProfile_DiskDefinitionKeys_DiskDefinitionId",
                        column: x => x.DiskDefinitionId,
                        principalSchema: "planner",
                        principalTable: "DiskDefinitionKeys",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    table.ForeignKey(
                        name: "FK_SystemDiskProfile_SystemProfiles_SystemProfileId",
                        column: x => x.SystemProfileId,
                        principalSchema: "planner",
                        principalTable: "SystemProfiles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The join table between prediction models and prediction system keys. Its composite
            // primary key stops the same key from being linked twice to one model.
            migrationBuilder.CreateTable(
                name: "PredictionModelSystems",
                schema: "planner",
                columns: table => new
                {
                    KeyId = table.Column<long>(type: "bigint", nullable: false),
                    PredictionModelId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // The primary-key index leads with KeyId, so PredictionModelId gets an index
                    // of its own later for lookups and cascades by model.
                    table.PrimaryKey("PK_PredictionModelSystems", x => new { x.KeyId, x.PredictionModelId });
                    table.ForeignKey(
                        name: "FK_PredictionModelSystems_PredictionModels_PredictionModelId",
                        column: x => x.PredictionModelId,
                        principalSchema: "planner",
                        principalTable: "PredictionModels",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // No delete action: a key still linked to any model cannot be deleted, while
                    // deleting the model removes its links through the cascade above.
                    table.ForeignKey(
                        name: "FK_PredictionModelSystems_PredictionSystemKeys_KeyId",
                        column: x => x.KeyId,
                        principalSchema: "planner",
                        principalTable: "PredictionSystemKeys",
                        principalColumn: "Id");
                });

            // One row per system in a prediction result, deleted with that result. SystemId is
            // nullable, and its reference to Systems has no delete action, so a system named in
            // any result cannot be deleted.
            migrationBuilder.CreateTable(
                name: "SystemResults",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    SystemId = table.Column<string>(type: "text", nullable: true),
                    PredictionResultId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SystemResults", x => x.Id);
                    table.ForeignKey(
                        name: "FK_SystemResults_PredictionResults_PredictionResultId",
                        column: x => x.PredictionResultId,
                        principalSchema: "planner",
                        principalTable: "PredictionResults",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_SystemResults_Systems_SystemId",
                        column: x => x.SystemId,
                        principalSchema: "planner",
                        principalTable: "Systems",
                        principalColumn: "Id");
                });

            // CpuResults, IoResults and WorkloadResults each hang off a system result with cascade
            // delete. They are the three branches of the result tree.
            migrationBuilder.CreateTable(
                name: "CpuResults",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    SystemResultId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CpuResults", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CpuResults_SystemResults_SystemResultId",
                        column: x => x.SystemResultId,
                        principalSchema: "planner",
                        principalTable: "SystemResults",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Busy is a required numeric. Name is nullable and need not be unique within a system
            // result.
            migrationBuilder.CreateTable(
                name: "IoResults",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    Busy = table.Column<decimal>(type: "numeric", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true),
                    SystemResultId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IoResults", x => x.Id);
                    table.ForeignKey(
                        name: "FK_IoResults_SystemResults_SystemResultId",
                        column: x => x.SystemResultId,
                        principalSchema: "planner",
                        principalTable: "SystemResults",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Workload results carry the Name indexed later. Advice and WorkloadSteps hang off
            // them.
            migrationBuilder.CreateTable(
                name: "WorkloadResults",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    SystemResultId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkloadResults", x => x.Id);
                    table.ForeignKey(
                        name: "FK_WorkloadResults_SystemResults_SystemResultId",
                        column: x => x.SystemResultId,
                        principalSchema: "planner",
                        principalTable: "SystemResults",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The steps of a CPU result. StepNumber is indexed but not unique, so a step number
            // may repeat across CPU results and even within one.
            migrationBuilder.CreateTable(
                name: "CpuSteps",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    CpuResultId = table.Column<int>(type: "integer", nullable: false),
                    StepNumber = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CpuSteps", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CpuSteps_CpuResults_CpuResultId",
                        column: x => x.CpuResultId,
                        principalSchema: "planner",
                        principalTable: "CpuResults",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // I/O steps mirror CPU steps and record a Busy value for each step number.
            migrationBuilder.CreateTable(
                name: "IoSteps",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    Busy = table.Column<decimal>(type: "numeric", nullable: false),
                    IoResultId = table.Column<int>(type: "integer", nullable: false),
                    StepNumber = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IoSteps", x => x.Id);
                    table.ForeignKey(
                        name: "FK_IoSteps_IoResults_IoResultId",
                        column: x => x.IoResultId,
                        principalSchema: "planner",
                        principalTable: "IoResults",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Advice for one workload result, at most one row each because of the unique index on
            // ResultId. The six delay, fraction and service values are nullable. ProblemStep, Code
            // and Status are required integers, and Devices is jsonb.
            migrationBuilder.CreateTable(
                name: "Advice",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    Code = table.Column<int>(type: "integer", nullable: false),
                    CpuDelay = table.Column<decimal>(type: "numeric", nullable: true),
                    CpuFraction = table.Column<decimal>(type: "numeric", nullable: true),
                    CpuService = table.Column<decimal>(type: "numeric", nullable: true),
                    IoDelay = table.Column<decimal>(type: "numeric", nullable: true),
                    IoFraction = table.Column<decimal>(type: "numeric", nullable: true),
                    IoService = table.Column<decimal>(type: "numeric", nullable: true),
                    ProblemStep = table.Column<int>(type: "integer", nullable: false),
                    ResultId = table.Column<int>(type: "integer", nullable: false),
                    Devices = table.Column<string>(type: "jsonb", nullable: true),
                    Status = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Advice", x => x.Id);
                    // Cascade from WorkloadResults. The rows in AdviceDisk then follow through
                    // their own cascade from Advice.
                    table.ForeignKey(
                        name: "FK_Advice_WorkloadResults_ResultId",
                        column: x => x.ResultId,
                        principalSchema: "planner",
                        principalTable: "WorkloadResults",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The per-step values of a workload result. RiskScore and Throughput may be null.
            migrationBuilder.CreateTable(
                name: "WorkloadSteps",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    RiskScore = table.Column<decimal>(type: "numeric", nullable: true),
                    StepNumber = table.Column<int>(type: "integer", nullable: false),
                    Throughput = table.Column<decimal>(type: "numeric", nullable: true),
                    WorkloadResultId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkloadSteps", x => x.Id);
                    table.ForeignKey(
                        name: "FK_WorkloadSteps_WorkloadResults_WorkloadResultId",
                        column: x => x.WorkloadResultId,
                        principalSchema: "planner",
                        principalTable: "WorkloadResults",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Named Busy values within one CPU step, deleted with the step.
            migrationBuilder.CreateTable(
                name: "CpuStepResults",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    Busy = table.Column<decimal>(type: "numeric", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true),
                    StepId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CpuStepResults", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CpuStepResults_CpuSteps_StepId",
                        column: x => x.StepId,
                        principalSchema: "planner",
                        principalTable: "CpuSteps",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Disk names attached to an advice. AdviceId is nullable, so a row can exist without
            // an advice, and the cascade removes attached rows when their advice is deleted.
            migrationBuilder.CreateTable(
                name: "AdviceDisk",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    AdviceId = table.Column<int>(type: "integer", nullable: true),
                    Name = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AdviceDisk", x => x.Id);
                    table.ForeignKey(
                        name: "FK_AdviceDisk_Advice_AdviceId",
                        column: x => x.AdviceId,
                        principalSchema: "planner",
                        principalTable: "Advice",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Splits a workload step into service and delay, once per integer BreakdownType.
            migrationBuilder.CreateTable(
                name: "WorkloadBreakdowns",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    BreakdownType = table.Column<int>(type: "integer", nullable: false),
                    Delay = table.Column<decimal>(type: "numeric", nullable: false),
                    Service = table.Column<decimal>(type: "numeric", nullable: false),
                    WorkloadStepId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkloadBreakdowns", x => x.Id);
                    // Allows one breakdown per type within a step. It also gives WorkloadResources
                    // a two-column target for its foreign key, so removing it would break that
                    // reference.
                    table.UniqueConstraint("AK_WorkloadBreakdowns_WorkloadStepId_BreakdownType", x => new { x.WorkloadStepId, x.BreakdownType });
                    table.ForeignKey(
                        name: "FK_WorkloadBreakdowns_WorkloadSteps_WorkloadStepId",
                        column: x => x.WorkloadStepId,
                        principalSchema: "planner",
                        principalTable: "WorkloadSteps",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The resources behind a breakdown, each with its own service, delay and integer Type.
            migrationBuilder.CreateTable(
                name: "WorkloadResources",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    Delay = table.Column<decimal>(type: "numeric", nullable: false),
                    IoBreakdownId = table.Column<int>(type: "integer", nullable: false),
                    IoBreakdownType = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: true),
                    Service = table.Column<decimal>(type: "numeric", nullable: false),
                    Type = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WorkloadResources", x => x.Id);
                    // The composite foreign key refers to the breakdown's WorkloadStepId and
                    // BreakdownType, not to its Id, so IoBreakdownId holds a step Id. For example,
                    // a resource with IoBreakdownId 7 and IoBreakdownType 2 belongs to the
                    // breakdown of step 7 with type 2, and it is deleted with that breakdown.
                    table.ForeignKey(
                        name: "FK_WorkloadResources_WorkloadBreakdowns_IoBreakdownId_IoBreakdownType",
                        columns: x => new { x.IoBreakdownId, x.IoBreakdownType },
                        principalSchema: "planner",
                        principalTable: "WorkloadBreakdowns",
                        principalColumns: new[] { "WorkloadStepId", "BreakdownType" },
                        onDelete: ReferentialAction.Cascade);
                });

            // Unique, so a second advice row for the same workload result is rejected. This index
            // is what makes Advice one-to-one with WorkloadResults.
            migrationBuilder.CreateIndex(
                name: "IX_Advice_ResultId",
                schema: "planner",
                table: "Advice",
                column: "ResultId",
                unique: true);

            // A plain index on the AdviceDisk foreign key, so lookups and cascades from an advice
            // find its disks by index.
            migrationBuilder.CreateIndex(
                name: "IX_AdviceDisk_AdviceId",
                schema: "planner",
                table: "AdviceDisk",
                column: "AdviceId");

            // Enforces the at-most-two rule for controller definitions. Because KeyId leads this
            // index, it also serves the KeyId foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_ControllerDefinitions_KeyId_UserDefined",
                schema: "planner",
                table: "ControllerDefinitions",
                columns: new[] { "KeyId", "UserDefined" },
                unique: true);

            // The same rule for CPU definitions: per key, one row with UserDefined false and one
            // with it true.
            migrationBuilder.CreateIndex(
                name: "IX_CpuDefinitions_KeyId_UserDefined",
                schema: "planner",
                table: "CpuDefinitions",
                columns: new[] { "KeyId", "UserDefined" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_CpuResults_SystemResultId",
                schema: "planner",
                table: "CpuResults",
                column: "SystemResultId");

            migrationBuilder.CreateIndex(
                name: "IX_CpuStepResults_StepId",
                schema: "planner",
                table: "CpuStepResults",
                column: "StepId");

            migrationBuilder.CreateIndex(
                name: "IX_CpuSteps_CpuResultId",
                schema: "planner",
                table: "CpuSteps",
                column: "CpuResultId");

            // A non-unique index for finding a given step number across CPU results. IoSteps and
            // WorkloadSteps get the same kind of index.
            migrationBuilder.CreateIndex(
                name: "IX_CpuSteps_StepNumber",
                schema: "planner",
                table: "CpuSteps",
                column: "StepNumber");

            // Makes NormalizedName unique among data sources. PostgreSQL does not compare rows
            // whose NormalizedName is null, so several such rows may exist.
            migrationBuilder.CreateIndex(
                name: "NameIndex",
                schema: "planner",
                table: "DataSources",
                column: "NormalizedName",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_DiskDefinitions_KeyId_UserDefined",
                schema: "planner",
                table: "DiskDefinitions",
                columns: new[] { "KeyId", "UserDefined" },
                unique: true);

            // Group names are indexed for lookup but may repeat, and so may metric names.
            migrationBuilder.CreateIndex(
                name: "IX_Groups_Name",
                schema: "planner",
                table: "Groups",
                column: "Name");

            migrationBuilder.CreateIndex(
                name: "IX_IoResults_SystemResultId",
                schema: "planner",
                table: "IoResults",
                column: "SystemResultId");

            migrationBuilder.CreateIndex(
                name: "IX_IoSteps_IoResultId",
                schema: "planner",
                table: "IoSteps",
                column: "IoResultId");

            migrationBuilder.CreateIndex(
                name: "IX_IoSteps_StepNumber",
                schema: "planner",
                table: "IoSteps",
                column: "StepNumber");

            // Covers lookups and cascades from Metrics. GroupId needs no index of its own because
            // it leads the alternate key.
            migrationBuilder.CreateIndex(
                name: "IX_MetricMappings_MetricId",
                schema: "planner",
                table: "MetricMappings",
                column: "MetricId");

            migrationBuilder.CreateIndex(
                name: "IX_Metrics_Name",
                schema: "planner",
                table: "Metrics",
                column: "Name");

            // Makes PredictionModels one-to-one with Predictions.
            migrationBuilder.CreateIndex(
                name: "IX_PredictionModels_PredictionId",
                schema: "planner",
                table: "PredictionModels",
                column: "PredictionId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_PredictionModelSystems_PredictionModelId",
                schema: "planner",
                table: "PredictionModelSystems",
                column: "PredictionModelId");

            // Makes PredictionResults one-to-one with Predictions.
            migrationBuilder.CreateIndex(
                name: "IX_PredictionResults_PredictionId",
                schema: "planner",
                table: "PredictionResults",
                column: "PredictionId",
                unique: true);

            // Indexes JobId for lookup, although JobId has no foreign key.
            migrationBuilder.CreateIndex(
                name: "IX_Predictions_JobId",
                schema: "planner",
                table: "Predictions",
                column: "JobId");

            migrationBuilder.CreateIndex(
                name: "IX_Predictions_PlanId",
                schema: "planner",
                table: "Predictions",
                column: "PlanId");

            migrationBuilder.CreateIndex(
                name: "IX_SystemControllerProfile_ControllerDefinitionId",
                schema: "planner",
                table: "SystemControllerProfile",
                column: "ControllerDefinitionId");

            // Controller profile names are unique within a system profile. Rows with a null Name
            // are not compared, so they may repeat.
            migrationBuilder.CreateIndex(
                name: "IX_SystemControllerProfile_SystemProfileId_Name",
                schema: "planner",
                table: "SystemControllerProfile",
                columns: new[] { "SystemProfileId", "Name" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_SystemCpuProfile_CpuDefinitionId",
                schema: "planner",
                table: "SystemCpuProfile",
                column: "CpuDefinitionId");

            // Keeps each system profile to at most one CPU profile.
            migrationBuilder.CreateIndex(
                name: "IX_SystemCpuProfile_SystemProfileId",
                schema: "planner",
                table: "SystemCpuProfile",
                column: "SystemProfileId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_SystemDiskProfile_DiskDefinitionId",
                schema: "planner",
                table: "SystemDiskProfile",
                column: "DiskDefinitionId");

            migrationBuilder.CreateIndex(
                name: "IX_SystemDiskProfile_SystemProfileId_Name",
                schema: "planner",
                table: "SystemDiskProfile",
                columns: new[] { "SystemProfileId", "Name" },
                unique: true);

            // Keeps each system to at most one profile. Rows with a null SystemId are not
            // compared, so several may exist.
            migrationBuilder.CreateIndex(
                name: "IX_SystemProfiles_SystemId",
                schema: "planner",
                table: "SystemProfiles",
                column: "SystemId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_SystemResults_PredictionResultId",
                schema: "planner",
                table: "SystemResults",
                column: "PredictionResultId");

            migrationBuilder.CreateIndex(
                name: "IX_SystemResults_SystemId",
                schema: "planner",
                table: "SystemResults",
                column: "SystemId");

            // Indexed but, unlike the data source index, not unique, so two systems may share a
            // normalized name.
            migrationBuilder.CreateIndex(
                name: "IX_Systems_NormalizedName",
                schema: "planner",
                table: "Systems",
                column: "NormalizedName");

            // Covers the composite breakdown reference, so cascades from WorkloadBreakdowns find
            // their resources by index.
            migrationBuilder.CreateIndex(
                name: "IX_WorkloadResources_IoBreakdownId_IoBreakdownType",
                schema: "planner",
                table: "WorkloadResources",
                columns: new[] { "IoBreakdownId", "IoBreakdownType" });

            // Workload result names are indexed for lookup but are not unique.
            migrationBuilder.CreateIndex(
                name: "IX_WorkloadResults_Name",
                schema: "planner",
                table: "WorkloadResults",
                column: "Name");

            migrationBuilder.CreateIndex(
                name: "IX_WorkloadResults_SystemResultId",
                schema: "planner",
                table: "WorkloadResults",
                column: "SystemResultId");

            migrationBuilder.CreateIndex(
                name: "IX_WorkloadSteps_StepNumber",
                schema: "planner",
                table: "WorkloadSteps",
                column: "StepNumber");

            // A plain index on the WorkloadSteps foreign key, like the indexes on the other
            // child-to-parent columns.
            migrationBuilder.CreateIndex(
                name: "IX_WorkloadSteps_WorkloadResultId",
                schema: "planner",
                table: "WorkloadSteps",
                column: "WorkloadResultId");
        }
    }
}
