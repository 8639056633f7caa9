/*
 * Moves the planner schema forward by one step and back again. Up drops the DataSources table and
 * adds a PredictionResultNotes table that hangs off PredictionResults. Down reverses both changes.
 * BuildTargetModel describes the whole entity model as it stands once Up has run. EF Core calls Up
 * or Down against PredictorContext's database and reads BuildTargetModel as this migration's
 * target model, without sending it to the database. The snapshot and Up must agree, so the Note
 * entity maps to exactly the table, key and indexes that Up creates.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Predictor.EntityFramework;

namespace Api.Server.Migrations
{
    /// <summary>
    /// These attributes tie the migration to PredictorContext and give it the id that places it in
    /// that context's migration history. Changing the id makes EF Core treat the migration as not
    /// yet applied.
    /// </summary>
    [DbContext(typeof(PredictorContext))]
    [Migration("20180806182935_Version2_1")]
    public class Version2_1 : Migration
    {
        /// <summary>
        /// Runs in a fixed order: drop the old table, create the new one, then add its indexes.
        /// Each CreateIndex must follow the CreateTable for the same table, because the index needs
        /// the table to exist.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every row it holds. Down rebuilds the table's structure
            // but starts it empty.
            migrationBuilder.DropTable(
                name: "DataSources",
                schema: "planner");

            // Id is a bigint filled by a PostgreSQL serial sequence, so inserts may leave it
            // unset. ResultId and Severity are NOT NULL, so every note needs both. Message may be
            // null.
            migrationBuilder.CreateTable(
                name: "PredictionResultNotes",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<long>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    Message = table.Column<string>(nullable: true),
                    ResultId = table.Column<int>(nullable: false),
                    Severity = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // The primary key uses only the generated Id. Several notes can therefore
                    // share the same ResultId and Severity.
                    table.PrimaryKey("PK_PredictionResultNotes", x => x.Id);
                    // Up needs planner.PredictionResults to exist with an Id column when it runs.
                    // With Cascade, deleting a prediction result row makes the database delete its
                    // notes too.
                    table.ForeignKey(
                        name: "FK_PredictionResultNotes_PredictionResults_ResultId",
                        column: x => x.ResultId,
                        principalSchema: "planner",
                        principalTable: "PredictionResults",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Backs lookups of all notes for one result. PostgreSQL does not index a foreign key
            // column on its own.
            migrationBuilder.CreateIndex(
                name: "IX_PredictionResultNotes_ResultId",
                schema: "planner",
                table: "PredictionResultNotes",
                column: "ResultId");

            // A separate single-column index on Severity lets notes be filtered by level across
            // all results, for example every note whose Severity is 2.
            migrationBuilder.CreateIndex(
                name: "IX_PredictionResultNotes_Severity",
                schema: "planner",
                table: "PredictionResultNotes",
                column: "Severity");
        }

        /// <summary>
        /// Undoes Up in reverse: the notes table goes first, then DataSources is rebuilt with its
        /// former columns and unique name index. Any notes are lost when their table is dropped.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "PredictionResultNotes",
                schema: "planner");

            // Rebuilds DataSources with a serial Id, a required Name of at most 256 characters,
            // and a Type column stored as jsonb. Only the structure comes back; the rows removed
            // by Up are not restored.
            migrationBuilder.CreateTable(
                name: "DataSources",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(maxLength: 256, nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn),
                    Content = table.Column<string>(nullable: true),
                    Name = table.Column<string>(maxLength: 256, nullable: false),
                    NormalizedName = table.Column<string>(nullable: true),
                    Type = table.Column<string>(type: "jsonb", nullable: true)
                },
                constraints: table =>
                {
                    // Id is the table's only key. Name uniqueness is enforced by the NameIndex
                    // created next, on NormalizedName rather than Name.
                    table.PrimaryKey("PK_DataSources", x => x.Id);
                });

            // Unique on NormalizedName, so two rows cannot share a normalized name. In PostgreSQL
            // a unique index still allows several rows whose NormalizedName is null.
            migrationBuilder.CreateIndex(
                name: "NameIndex",
                schema: "planner",
                table: "DataSources",
                column: "NormalizedName",
                unique: true);
        }

        /// <summary>
        /// Declares every entity, property, key, index, inheritance mapping and relationship as
        /// they stand after Up. EF Core uses this model as this migration's target, not the live
        /// entity classes. Entities are listed first with their columns, then derived types, then
        /// relationships in a second pass. An entity name may therefore appear twice: once for its
        /// columns and again for its foreign keys.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Tables with no schema of their own go into planner. Keys without a set strategy use
            // serial columns. 63 is PostgreSQL's identifier length limit, which EF Core respects
            // when it builds constraint and index names.
            modelBuilder
                .HasDefaultSchema("planner")
                .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn)
                .HasAnnotation("ProductVersion", "2.1.1-rtm-30846")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // Root of an inheritance hierarchy kept in one table. The int Discriminator column
            // tells its two derived types apart; their values are set further down.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.BaseSystem", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("Discriminator");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<string>("NormalizedName");

                    b.Property<string>("Platform");

                    b.Property<int>("Type");

                    // The key is a string, so rows are matched by Id text. SystemResult and
                    // PredictionSystemKey use this value as their SystemId.
                    b.HasKey("Id");

                    // The index on NormalizedName is not unique, so two systems may share a
                    // normalized name.
                    b.HasIndex("NormalizedName");

                    b.ToTable("Systems");

                    // Makes Discriminator the column EF Core reads to choose the CLR type when it
                    // loads a row. Only the values 0 and 1 are mapped below.
                    b.HasDiscriminator<int>("Discriminator");
                });

            // Groups are looked up by a string Id. The Name index is not unique, so duplicate
            // names are allowed.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Group", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.HasIndex("Name");

                    b.ToTable("Groups");
                });

            // Base of a two-type hierarchy whose discriminator is the bool UserDefined column.
            // Each row belongs to one ControllerDefinitionKey through KeyId.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseControllerDefinition", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<long>("KeyId");

                    b.Property<decimal>("Overhead");

                    b.Property<decimal>("TransferRate");

                    b.Property<bool>("UserDefined");

                    b.HasKey("Id");

                    // The unique pair (KeyId, UserDefined) allows at most two rows per key: one
                    // built-in and one user-defined. For key 7, rows (7, false) and (7, true) can
                    // coexist, but a second (7, false) is rejected.
                    b.HasIndex("KeyId", "UserDefined")
                        .IsUnique();

                    b.ToTable("ControllerDefinitions");

                    // UserDefined serves both as the discriminator and as part of the unique
                    // index. Changing a row's type changes which slot for its key it takes.
                    b.HasDiscriminator<bool>("UserDefined");
                });

            // Follows the same pattern as the controller definitions: a bool UserDefined
            // discriminator and a unique (KeyId, UserDefined) pair. It adds a relative performance
            // figure and speed-up factors.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseCpuDefinition", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<long>("KeyId");

                    b.Property<decimal>("RelativePerformance");

                    // The CLR property holds JSON text in a jsonb column named SpeedUpFactors.
                    // PostgreSQL rejects text that does not parse as JSON.
                    b.Property<string>("SerializedSpeedupFactors")
                        .HasColumnName("SpeedUpFactors")
                        .HasColumnType("jsonb");

                    b.Property<bool>("UserDefined");

                    b.HasKey("Id");

                    b.HasIndex("KeyId", "UserDefined")
                        .IsUnique();

                    b.ToTable("CpuDefinitions");

                    b.HasDiscriminator<bool>("UserDefined");
                });

            // A disk definition row may leave CacheHitRate, Rpm, Slip and UserChangeCache null.
            // SeekTime, TransferRate and Type are always required.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseDiskDefinition", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<decimal?>("CacheHitRate");

                    b.Property<long>("KeyId");

                    b.Property<decimal?>("Rpm");

                    b.Property<decimal>("SeekTime");

                    b.Property<bool?>("Slip");

                    b.Property<decimal>("TransferRate");

                    b.Property<int>("Type");

                    b.Property<bool?>("UserChangeCache");

                    b.Property<bool>("UserDefined");

                    b.HasKey("Id");

                    // Allows one built-in and one user-defined disk definition per
                    // DiskDefinitionKey, as with the other definition tables.
                    b.HasIndex("KeyId", "UserDefined")
                        .IsUnique();

                    b.ToTable("DiskDefinitions");

                    b.HasDiscriminator<bool>("UserDefined");
                });

            // Combines the CPU fields, RelativePerformance and jsonb SpeedUpFactors, with
            // TransferRate, VCpus and ThreadsPerCore. It keeps the shared rule of one row per
            // (KeyId, UserDefined) pair.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseEc2InstanceDefinition", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<long>("KeyId");

                    b.Property<decimal>("RelativePerformance");

                    b.Property<string>("SerializedSpeedupFactors")
                        .HasColumnName("SpeedUpFactors")
                        .HasColumnType("jsonb");

                    b.Property<int>("ThreadsPerCore");

                    b.Property<decimal>("TransferRate");

                    b.Property<bool>("UserDefined");

                    b.Property<int>("VCpus");

                    b.HasKey("Id");

                    b.HasIndex("KeyId", "UserDefined")
                        .IsUnique();

                    b.ToTable("Ec2InstanceDefinitions");

                    b.HasDiscriminator<bool>("UserDefined");
                });

            // Key tables give each definition family a stable long Id. Definitions and profiles
            // point at that Id instead of repeating the identifying columns.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.Keys.ControllerDefinitionKey", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<int>("Platform");

                    b.HasKey("Id");

                    // An alternate key is a unique constraint that other entities may also
                    // reference. Here a Name may repeat only across different Platform values.
                    b.HasAlternateKey("Name", "Platform");

                    b.ToTable("ControllerDefinitionKeys");
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.Keys.CpuDefinitionKey", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("Cores");

                    b.Property<int>("MHz");

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<int>("Platform");

                    b.Property<int>("Threads");

                    b.HasKey("Id");

                    // CPU keys are unique on five columns. The same Name and Platform with a
                    // different Cores, Threads or MHz value counts as a separate key; for example,
                    // 4 cores at 2400 MHz and 8 cores at 2400 MHz give two rows.
                    b.HasAlternateKey("Name", "Platform", "Cores", "Threads", "MHz");

                    b.ToTable("CpuDefinitionKeys");
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.Keys.DiskDefinitionKey", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<int>("Platform");

                    b.HasKey("Id");

                    // Unique on Name and Platform only, as for controller keys.
                    b.HasAlternateKey("Name", "Platform");

                    b.ToTable("DiskDefinitionKeys");
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.Keys.Ec2InstanceDefinitionKey", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name")
                        .IsRequired();

                    b.Property<int>("Platform");

                    b.HasKey("Id");

                    // Unique on Name and Platform only, as for controller and disk keys.
                    b.HasAlternateKey("Name", "Platform");

                    b.ToTable("Ec2InstanceDefinitionKeys");
                });

            // Metrics use a string Id. The Name index speeds lookups but does not stop duplicate
            // names.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Metric", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.HasIndex("Name");

                    b.ToTable("Metrics");
                });

            // Links a Group to a Metric for one Type. Category, Path and View are required text.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.MetricMapping", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Category")
                        .IsRequired();

                    b.Property<string>("GroupId")
                        .IsRequired();

                    b.Property<string>("MetricId")
                        .IsRequired();

                    b.Property<string>("Path")
                        .IsRequired();

                    b.Property<int>("Type");

                    b.Property<string>("View")
                        .IsRequired();

                    b.HasKey("Id");

                    // A group and metric pair may appear once per Type. Adding (g1, m1, 0) twice
                    // fails, while (g1, m1, 1) is accepted.
                    b.HasAlternateKey("GroupId", "MetricId", "Type");

                    // Only MetricId needs its own index. Lookups by GroupId can use the alternate
                    // key, because GroupId is its leading column.
                    b.HasIndex("MetricId");

                    b.ToTable("MetricMappings");
                });

            // Plans keep their systems, baseline systems, events and steps as JSON text in four
            // jsonb columns, not in child tables. Their contents are therefore not covered by any
            // foreign key.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Plan.PredictionPlan", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTimeOffset>("CreatedAt");

                    b.Property<string>("CreatedBy");

                    b.Property<string>("Description");

                    b.Property<DateTimeOffset>("ModifiedAt");

                    b.Property<string>("ModifiedBy");

                    b.Property<string>("Name");

                    b.Property<string>("SerializedBaselineSystems")
                        .HasColumnName("BaselineSystems")
                        .HasColumnType("jsonb");

                    b.Property<string>("SerializedEvents")
                        .HasColumnName("Events")
                        .HasColumnType("jsonb");

                    b.Property<string>("SerializedSteps")
                        .HasColumnName("Steps")
                        .HasColumnType("jsonb");

                    b.Property<string>("SerializedSystems")
                        .HasColumnName("Systems")
                        .HasColumnType("jsonb");

                    b.HasKey("Id");

                    b.ToTable("Plans");
                });

            // Each prediction belongs to one plan. JobId is optional and indexed, so predictions
            // can be found by job even when many have none.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Prediction", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("JobId");

                    b.Property<int>("PlanId");

                    b.HasKey("Id");

                    b.HasIndex("JobId");

                    b.HasIndex("PlanId");

                    b.ToTable("Predictions");
                });

            // The unique index on PredictionId gives each prediction at most one model, matching
            // the one-to-one link declared later.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("PredictionId");

                    b.Property<string>("SerializedSteps")
                        .HasColumnName("Steps")
                        .HasColumnType("jsonb");

                    b.Property<string>("StepLabel");

                    b.HasKey("Id");

                    b.HasIndex("PredictionId")
                        .IsUnique();

                    b.ToTable("PredictionModels");
                });

            // Has no generated key. The pair (KeyId, PredictionModelId) is the key, so a model can
            // list a given system key only once.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionModelSystem", b =>
                {
                    b.Property<long>("KeyId");

                    b.Property<int>("PredictionModelId");

                    b.Property<string>("SerializedWorkloadAttributes")
                        .HasColumnName("WorkloadAttributes")
                        .HasColumnType("jsonb");

                    b.HasKey("KeyId", "PredictionModelId");

                    // PredictionModelId gets its own index because it is the second column of the
                    // composite key. An index on the key alone does not serve lookups by that
                    // column.
                    b.HasIndex("PredictionModelId");

                    b.ToTable("PredictionModelSystems");
                });

            // The unique PredictionId allows at most one result per prediction. Status and the
            // failure fields are free text, and TotalSteps may be null.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionResult", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("FailureReason");

                    b.Property<string>("FailureStep");

                    b.Property<int>("PredictionId");

                    b.Property<string>("Status");

                    b.Property<int?>("TotalSteps");

                    b.HasKey("Id");

                    b.HasIndex("PredictionId")
                        .IsUnique();

                    b.ToTable("PredictionResults");
                });

            // Identifies one system's workload set over a time window. The long Id lets model
            // systems and model inputs refer to it by a single column.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionSystemKey", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTimeOffset>("EndTime");

                    b.Property<DateTimeOffset>("StartTime");

                    b.Property<string>("SystemId")
                        .IsRequired();

                    b.Property<string>("WorkloadSet")
                        .IsRequired();

                    b.HasKey("Id");

                    // Two keys cannot share all four of SystemId, WorkloadSet, StartTime and
                    // EndTime. Changing any one value, such as EndTime, makes a new key allowed.
                    b.HasAlternateKey("SystemId", "WorkloadSet", "StartTime", "EndTime");

                    b.ToTable("PredictionSystemKeys");
                });

            // A system profile may hold many controller profiles. Each one may point at a
            // controller key through the nullable ControllerDefinitionId.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemControllerProfile", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    // Despite its name, this column refers to ControllerDefinitionKeys.Id, as the
                    // relationship below shows, and not to a row in ControllerDefinitions.
                    b.Property<long?>("ControllerDefinitionId");

                    b.Property<string>("Name");

                    b.Property<string>("SerializedDiscoveredType")
                        .HasColumnName("DiscoveredType")
                        .HasColumnType("jsonb");

                    b.Property<int>("Servers");

                    b.Property<int>("SystemProfileId");

                    b.HasKey("Id");

                    b.HasIndex("ControllerDefinitionId");

                    // Controller names must be unique within one system profile, but the same name
                    // may appear under another profile.
                    b.HasIndex("SystemProfileId", "Name")
                        .IsUnique();

                    b.ToTable("SystemControllerProfile");
                });

            // The unique SystemProfileId allows at most one CPU profile per system profile.
            // CpuDefinitionId may be null and refers to a CPU definition key.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemCpuProfile", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<long?>("CpuDefinitionId");

                    b.Property<string>("SerializedDiscoveredType")
                        .HasColumnName("DiscoveredType")
                        .HasColumnType("jsonb");

                    b.Property<int>("SystemProfileId");

                    b.HasKey("Id");

                    b.HasIndex("CpuDefinitionId");

                    b.HasIndex("SystemProfileId")
                        .IsUnique();

                    b.ToTable("SystemCpuProfile");
                });

            // Shaped like the controller profile: many per system profile, unique by
            // (SystemProfileId, Name), with an optional reference to a disk key.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemDiskProfile", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<long?>("DiskDefinitionId");

                    b.Property<string>("Name");

                    b.Property<string>("SerializedDiscoveredType")
                        .HasColumnName("DiscoveredType")
                        .HasColumnType("jsonb");

                    b.Property<int>("Servers");

                    b.Property<int>("SystemProfileId");

                    b.HasKey("Id");

                    b.HasIndex("DiskDefinitionId");

                    b.HasIndex("SystemProfileId", "Name")
                        .IsUnique();

                    b.ToTable("SystemDiskProfile");
                });

            // At most one EC2 instance profile per system profile, enforced by the unique
            // SystemProfileId. The instance reference may be null.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemEc2InstanceProfile", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<long?>("Ec2InstanceDefinitionId");

                    b.Property<string>("SerializedDiscoveredType")
                        .HasColumnName("DiscoveredType")
                        .HasColumnType("jsonb");

                    b.Property<int>("SystemProfileId");

                    b.HasKey("Id");

                    b.HasIndex("Ec2InstanceDefinitionId");

                    b.HasIndex("SystemProfileId")
                        .IsUnique();

                    b.ToTable("SystemEc2InstanceProfile");
                });

            // The unique SystemId allows at most one profile per system. Several rows whose
            // SystemId is null can still exist in PostgreSQL.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemProfile", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<DateTimeOffset?>("LastModified");

                    b.Property<string>("SystemId");

                    b.HasKey("Id");

                    b.HasIndex("SystemId")
                        .IsUnique();

                    b.ToTable("SystemProfiles");
                });

            // CPU result steps are indexed by StepNumber on its own. The index is not unique, so
            // the same number occurs under many CPU results.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Cpu.Step", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("CpuResultId");

                    b.Property<int>("StepNumber");

                    b.HasKey("Id");

                    b.HasIndex("CpuResultId");

                    b.HasIndex("StepNumber");

                    b.ToTable("CpuSteps");
                });

            // This entity is mapped to the CpuStepResults table. Each row records a Busy value for
            // one named workload within a CPU step.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Cpu.Workload", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<decimal>("Busy");

                    b.Property<string>("Name");

                    b.Property<int>("StepId");

                    b.HasKey("Id");

                    b.HasIndex("StepId");

                    b.ToTable("CpuStepResults");
                });

            // A CPU result only ties its steps to a system result; its own column is just the
            // parent id.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.CpuResult", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("SystemResultId");

                    b.HasKey("Id");

                    b.HasIndex("SystemResultId");

                    b.ToTable("CpuResults");
                });

            // I/O steps have the same shape as CPU steps but carry Busy on the step itself, with
            // no per-workload rows.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Io.Step", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<decimal>("Busy");

                    b.Property<int>("IoResultId");

                    b.Property<int>("StepNumber");

                    b.HasKey("Id");

                    b.HasIndex("IoResultId");

                    b.HasIndex("StepNumber");

                    b.ToTable("IoSteps");
                });

            // I/O results carry a name and a Busy value of their own in addition to their steps.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.IoResult", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<decimal>("Busy");

                    b.Property<string>("Name");

                    b.Property<int>("SystemResultId");

                    b.HasKey("Id");

                    b.HasIndex("SystemResultId");

                    b.ToTable("IoResults");
                });

            // Matches the table Up creates: a long serial Id, optional Message, and required
            // ResultId and Severity, with both indexes. A change to either side has to be made on
            // the other as well.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Note", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Message");

                    b.Property<int>("ResultId");

                    b.Property<int>("Severity");

                    b.HasKey("Id");

                    b.HasIndex("ResultId");

                    b.HasIndex("Severity");

                    b.ToTable("PredictionResultNotes");
                });

            // Groups one system's CPU, I/O and workload results under a prediction result.
            // SystemId is indexed and may be null, as it is not marked required.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.SystemResult", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("PredictionResultId");

                    b.Property<string>("SystemId");

                    b.HasKey("Id");

                    b.HasIndex("PredictionResultId");

                    b.HasIndex("SystemId");

                    b.ToTable("SystemResults");
                });

            // Holds advice for one workload result. The optional CPU and I/O figures stay null
            // when not computed, and the affected devices are stored as jsonb text.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Advice", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("Code");

                    b.Property<decimal?>("CpuDelay");

                    b.Property<decimal?>("CpuFraction");

                    b.Property<decimal?>("CpuService");

                    b.Property<decimal?>("IoDelay");

                    b.Property<decimal?>("IoFraction");

                    b.Property<decimal?>("IoService");

                    b.Property<int>("ProblemStep");

                    b.Property<int>("ResultId");

                    b.Property<string>("SerializedDevices")
                        .HasColumnName("Devices")
                        .HasColumnType("jsonb");

                    b.Property<int>("Status");

                    b.HasKey("Id");

                    // Unique on ResultId, so each workload result has at most one Advice row. This
                    // matches the one-to-one link declared later.
                    b.HasIndex("ResultId")
                        .IsUnique();

                    b.ToTable("Advice");
                });

            // AdviceId is nullable, so a disk row may exist with no parent advice. Rows that do
            // have a parent are removed along with it.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.AdviceDisk", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int?>("AdviceId");

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.HasIndex("AdviceId");

                    b.ToTable("AdviceDisk");
                });

            // Root of a hierarchy discriminated by the int BreakdownType column. Each breakdown
            // belongs to a workload step and records Delay and Service.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Breakdown", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("BreakdownType");

                    b.Property<decimal>("Delay");

                    b.Property<decimal>("Service");

                    b.Property<int>("WorkloadStepId");

                    b.HasKey("Id");

                    b.ToTable("WorkloadBreakdowns");

                    // BreakdownType is both the discriminator and part of the principal key that
                    // Resource points at. A step can therefore hold at most one breakdown of each
                    // type.
                    b.HasDiscriminator<int>("BreakdownType");
                });

            // Resources belong to an I/O breakdown through two columns that hold the step id and
            // the breakdown type, not the breakdown's Id. Type here is the resource's own column,
            // separate from IoBreakdownType.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Resource", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<decimal>("Delay");

                    b.Property<int>("IoBreakdownId");

                    b.Property<int>("IoBreakdownType");

                    b.Property<string>("Name");

                    b.Property<decimal>("Service");

                    b.Property<int>("Type");

                    b.HasKey("Id");

                    // The composite index matches the two-column foreign key used to find a
                    // breakdown's resources.
                    b.HasIndex("IoBreakdownId", "IoBreakdownType");

                    b.ToTable("WorkloadResources");
                });

            // Workload steps carry an optional RiskScore and Throughput. StepNumber is indexed on
            // its own and repeats across workload results.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Step", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<decimal?>("RiskScore");

                    b.Property<int>("StepNumber");

                    b.Property<decimal?>("Throughput");

                    b.Property<int>("WorkloadResultId");

                    b.HasKey("Id");

                    b.HasIndex("StepNumber");

                    b.HasIndex("WorkloadResultId");

                    b.ToTable("WorkloadSteps");
                });

            // Workload results are indexed by Name and by their parent system result. Neither
            // index is unique.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.WorkloadResult", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name");

                    b.Property<int>("SystemResultId");

                    b.HasKey("Id");

                    b.HasIndex("Name");

                    b.HasIndex("SystemResultId");

                    b.ToTable("WorkloadResults");
                });

            // Settings have no generated key. A Name may repeat only under different Type values;
            // for example, (0, "x") and (1, "x") can coexist.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Setting", b =>
                {
                    b.Property<int>("Type");

                    b.Property<string>("Name");

                    b.Property<string>("Value");

                    b.HasKey("Type", "Name");

                    b.ToTable("Settings");
                });

            // KeyId is both the primary key and the foreign key to PredictionSystemKey. Each key
            // therefore has at most one model input, stored as jsonb text.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.SystemModelInput", b =>
                {
                    b.Property<long>("KeyId");

                    b.Property<string>("ModelInput")
                        .HasColumnType("jsonb");

                    b.HasKey("KeyId");

                    b.ToTable("SystemModelInputs");
                });

            // Rows whose Discriminator equals 1 load as PredictionPlanSystem. It adds no columns
            // of its own to BaseSystem.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionPlanSystem", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.BaseSystem");

                    b.ToTable("PredictionPlanSystem");

                    b.HasDiscriminator().HasValue(1);
                });

            // Rows whose Discriminator equals 0 load as System. Only this type maps Created and
            // LastModified, so those values belong to discriminator-0 rows.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.System", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.BaseSystem");

                    b.Property<DateTimeOffset>("Created");

                    b.Property<DateTimeOffset>("LastModified");

                    b.ToTable("System");

                    b.HasDiscriminator().HasValue(0);
                });

            // A false UserDefined value marks a built-in controller definition.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.ControllerDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseControllerDefinition");

                    b.ToTable("ControllerDefinition");

                    b.HasDiscriminator().HasValue(false);
                });

            // A true UserDefined value marks a user-defined controller definition. Every row of
            // the base table is one of these two types.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.UserDefinedControllerDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseControllerDefinition");

                    b.ToTable("UserDefinedControllerDefinition");

                    b.HasDiscriminator().HasValue(true);
                });

            // The CPU, disk and EC2 families below repeat the controller pattern: false maps to
            // the built-in type and true to the user-defined one.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.CpuDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseCpuDefinition");

                    b.ToTable("CpuDefinition");

                    b.HasDiscriminator().HasValue(false);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.UserDefinedCpuDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseCpuDefinition");

                    b.ToTable("UserDefinedCpuDefinition");

                    b.HasDiscriminator().HasValue(true);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.DiskDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseDiskDefinition");

                    b.ToTable("DiskDefinition");

                    b.HasDiscriminator().HasValue(false);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.UserDefinedDiskDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseDiskDefinition");

                    b.ToTable("UserDefinedDiskDefinition");

                    b.HasDiscriminator().HasValue(true);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.Ec2InstanceDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseEc2InstanceDefinition");

                    b.ToTable("Ec2InstanceDefinition");

                    b.HasDiscriminator().HasValue(false);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.UserDefinedEc2InstanceDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseEc2InstanceDefinition");

                    b.ToTable("UserDefinedEc2InstanceDefinition");

                    b.HasDiscriminator().HasValue(true);
                });

            // Breakdown rows with BreakdownType 0 load as CpuBreakdown.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.CpuBreakdown", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Results.Workload.Breakdown");

                    b.ToTable("CpuBreakdown");

                    b.HasDiscriminator().HasValue(0);
                });

            // Breakdown rows with BreakdownType 1 load as IoBreakdown, the only breakdown type
            // that owns Resource rows.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.IoBreakdown", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Results.Workload.Breakdown");

                    b.ToTable("IoBreakdown");

                    b.HasDiscriminator().HasValue(1);
                });

            // Second pass over the model: each relationship is attached to entities already
            // declared above. Deleting a ControllerDefinitionKey cascades to every definition that
            // uses it, built-in and user-defined alike.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseControllerDefinition", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Hardware.Keys.ControllerDefinitionKey", "Key")
                        .WithMany()
                        .HasForeignKey("KeyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The CPU, disk and EC2 definition families below use the same rule: deleting a key
            // also deletes its definitions.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseCpuDefinition", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Hardware.Keys.CpuDefinitionKey", "Key")
                        .WithMany()
                        .HasForeignKey("KeyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseDiskDefinition", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Hardware.Keys.DiskDefinitionKey", "Key")
                        .WithMany()
                        .HasForeignKey("KeyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseEc2InstanceDefinition", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Hardware.Keys.Ec2InstanceDefinitionKey", "Key")
                        .WithMany()
                        .HasForeignKey("KeyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting either the Group or the Metric removes the mapping that joins them.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.MetricMapping", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Group", "Group")
                        .WithMany()
                        .HasForeignKey("GroupId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Predictor.EntityFramework.Entities.Metric", "Metric")
                        .WithMany()
                        .HasForeignKey("MetricId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // No navigation is named, so the link exists only through PlanId. Deleting a plan
            // deletes its predictions, and from there the models and results hanging off them.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Prediction", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Plan.PredictionPlan")
                        .WithMany()
                        .HasForeignKey("PlanId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // One-to-one through the unique PredictionId. Prediction exposes it as Model, and
            // removing the prediction removes the model.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionModel", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Prediction")
                        .WithOne("Model")
                        .HasForeignKey("Predictor.EntityFramework.Entities.PredictionModel", "PredictionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Restrict stops a PredictionSystemKey from being deleted while any model system still
            // points at it. Cascade from the model side removes the model's system rows with the
            // model.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionModelSystem", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.PredictionSystemKey", "Key")
                        .WithMany()
                        .HasForeignKey("KeyId")
                        .OnDelete(DeleteBehavior.Restrict);

                    b.HasOne("Predictor.EntityFramework.Entities.PredictionModel", "Model")
                        .WithMany("Systems")
                        .HasForeignKey("PredictionModelId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // One-to-one through the unique PredictionId, exposed on Prediction as Result. The
            // cascade carries on down through notes, system results and all their children.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionResult", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Prediction")
                        .WithOne("Result")
                        .HasForeignKey("Predictor.EntityFramework.Entities.PredictionResult", "PredictionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Points at the System type, not at BaseSystem. With Restrict, a system that still has
            // prediction keys cannot be deleted until those keys are gone.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionSystemKey", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.System", "System")
                        .WithMany()
                        .HasForeignKey("SystemId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // SetNull keeps the controller profile when its key is deleted and clears
            // ControllerDefinitionId instead. HasConstraintName fixes the constraint's name rather
            // than leaving it generated.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemControllerProfile", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Hardware.Keys.ControllerDefinitionKey", "ControllerDefinitionKey")
                        .WithMany()
                        .HasForeignKey("ControllerDefinitionId")
                        .HasConstraintName("FK_SystemControllerProfile_ControllerDefinitionKeys_ControllerDefinitionId")
                        .OnDelete(DeleteBehavior.SetNull);

                    // Controller profiles are listed on SystemProfile as ControllerProfiles and
                    // are deleted with it.
                    b.HasOne("Predictor.EntityFramework.Entities.Profile.SystemProfile")
                        .WithMany("ControllerProfiles")
                        .HasForeignKey("SystemProfileId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting a CPU key clears the profile's reference. The profile itself is one-to-one
            // with SystemProfile, as CpuProfile, and goes when that profile is deleted.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemCpuProfile", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Hardware.Keys.CpuDefinitionKey", "CpuDefinitionKey")
                        .WithMany()
                        .HasForeignKey("CpuDefinitionId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("Predictor.EntityFramework.Entities.Profile.SystemProfile")
                        .WithOne("CpuProfile")
                        .HasForeignKey("Predictor.EntityFramework.Entities.Profile.SystemCpuProfile", "SystemProfileId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Disk profiles follow the controller rules: their key reference is cleared on delete,
            // and they are removed along with their system profile.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemDiskProfile", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Hardware.Keys.DiskDefinitionKey", "DiskDefinitionKey")
                        .WithMany()
                        .HasForeignKey("DiskDefinitionId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("Predictor.EntityFramework.Entities.Profile.SystemProfile")
                        .WithMany("DiskProfiles")
                        .HasForeignKey("SystemProfileId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // EC2 profiles are one-to-one with SystemProfile, as Ec2InstanceProfile. Their key
            // reference is cleared when the key is deleted, and the constraint name is fixed here.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemEc2InstanceProfile", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Hardware.Keys.Ec2InstanceDefinitionKey", "Ec2InstanceDefinitionKey")
                        .WithMany()
                        .HasForeignKey("Ec2InstanceDefinitionId")
                        .HasConstraintName("FK_SystemEc2InstanceProfile_Ec2InstanceDefinitionKeys_Ec2InstanceDefinitionId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("Predictor.EntityFramework.Entities.Profile.SystemProfile")
                        .WithOne("Ec2InstanceProfile")
                        .HasForeignKey("Predictor.EntityFramework.Entities.Profile.SystemEc2InstanceProfile", "SystemProfileId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting a System deletes its profile, and through it every CPU, disk, controller
            // and EC2 profile under that profile.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemProfile", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.System", "System")
                        .WithOne()
                        .HasForeignKey("Predictor.EntityFramework.Entities.Profile.SystemProfile", "SystemId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // CPU steps are exposed as Steps on CpuResult and deleted with it.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Cpu.Step", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.CpuResult")
                        .WithMany("Steps")
                        .HasForeignKey("CpuResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Per-workload CPU rows are exposed as Workloads on their step and deleted with it.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Cpu.Workload", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.Cpu.Step")
                        .WithMany("Workloads")
                        .HasForeignKey("StepId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Each system result owns its CPU results through CpuResults.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.CpuResult", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.SystemResult")
                        .WithMany("CpuResults")
                        .HasForeignKey("SystemResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // I/O steps are exposed as Steps on IoResult and deleted with it.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Io.Step", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.IoResult")
                        .WithMany("Steps")
                        .HasForeignKey("IoResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Each system result owns its I/O results through IoResults.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.IoResult", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.SystemResult")
                        .WithMany("IoResults")
                        .HasForeignKey("SystemResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // This relationship, named Notes on PredictionResult, is the model side of the
            // FK_PredictionResultNotes_PredictionResults_ResultId constraint that Up creates.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Note", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.PredictionResult")
                        .WithMany("Notes")
                        .HasForeignKey("ResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // System results are exposed as Systems on PredictionResult. Deleting a prediction
            // result deletes them and every CPU, I/O and workload row below them.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.SystemResult", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.PredictionResult")
                        .WithMany("Systems")
                        .HasForeignKey("PredictionResultId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // Points at BaseSystem, so a result may name either kind of system. No
                    // OnDelete is given, so EF Core's default for this optional link applies
                    // rather than a cascade.
                    b.HasOne("Predictor.EntityFramework.Entities.BaseSystem", "System")
                        .WithMany()
                        .HasForeignKey("SystemId");
                });

            // One-to-one with WorkloadResult, exposed there as Advice, through the unique
            // ResultId. Deleting the workload result deletes the advice and then its disks.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Advice", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.WorkloadResult")
                        .WithOne("Advice")
                        .HasForeignKey("Predictor.EntityFramework.Entities.Results.Workload.Advice", "ResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Advice disks are exposed as Disks on Advice and deleted with it.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.AdviceDisk", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.Workload.Advice")
                        .WithMany("Disks")
                        .HasForeignKey("AdviceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Breakdowns are exposed as Breakdowns on a workload step and deleted with it.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Breakdown", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.Workload.Step")
                        .WithMany("Breakdowns")
                        .HasForeignKey("WorkloadStepId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The principal key is (WorkloadStepId, BreakdownType), so EF Core treats that pair as
            // a unique alternate key on WorkloadBreakdowns. A resource with IoBreakdownId 12 and
            // IoBreakdownType 1 belongs to the I/O breakdown of workload step 12, and is deleted
            // with it.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Resource", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.Workload.IoBreakdown")
                        .WithMany("Resources")
                        .HasForeignKey("IoBreakdownId", "IoBreakdownType")
                        .HasConstraintName("FK_WorkloadResources_WorkloadBreakdowns_IoBreakdownId_IoBreakdownType")
                        .HasPrincipalKey("WorkloadStepId", "BreakdownType")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Workload steps are exposed as Steps on WorkloadResult and deleted with it.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Step", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.WorkloadResult")
                        .WithMany("Steps")
                        .HasForeignKey("WorkloadResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Each system result owns its workload results through WorkloadResults.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.WorkloadResult", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.SystemResult")
                        .WithMany("WorkloadResults")
                        .HasForeignKey("SystemResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Exposed on PredictionSystemKey as ModelInput. Restrict blocks deleting a key that
            // still has a model input, so the input row has to be removed first.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.SystemModelInput", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.PredictionSystemKey", "Key")
                        .WithOne("ModelInput")
                        .HasForeignKey("Predictor.EntityFramework.Entities.SystemModelInput", "KeyId")
                        .OnDelete(DeleteBehavior.Restrict);
                });
        }
    }
}
