/*
 * Adds three columns in the "planner" schema: a nullable Detail text column on PredictionResults,
 * and IsCurrent and Memory on Ec2InstanceDefinitions. EF Core's migration runner calls Up when
 * moving forward and Down when rolling back, and Down drops exactly the columns Up adds.
 * BuildTargetModel changes nothing in the database. It describes the entity model as it stands
 * once Up has run: tables, keys, indexes, inheritance discriminators and relationships with their
 * delete rules. The migrations tooling reads that description for later model comparisons, so it
 * must match the columns Up creates, as it does for Detail, IsCurrent and Memory.
 */
using Microsoft.EntityFrameworkCore;
using Predictor.EntityFramework;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using System;
using Shared.EntityFramework.Entities;
using Predictor.EntityFramework.Entities;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Hardware.Keys;
using Predictor.EntityFramework.Entities.Results;
using Predictor.EntityFramework.Entities.Results.Cpu;
using Predictor.EntityFramework.Entities.Results.Io;
using Predictor.EntityFramework.Entities.Plan;
using Predictor.EntityFramework.Entities.Profile;
using Predictor.EntityFramework.Entities.Results.Workload;
using Predictor.EntityFramework.Entities.Calendar;

namespace Api.Server.Migrations
{
    /// <summary>
    /// DbContext ties this migration to PredictorContext. The Migration identifier string decides
    /// where this migration falls in the ordered sequence and is the value recorded in the
    /// migrations history table once applied. Renaming it makes EF treat the migration as not yet
    /// applied.
    /// </summary>
    [DbContext(typeof(PredictorContext))]
    [Migration("20190904155826_Version2_5")]
    public class Version2_5 : Migration
    {
        /// <summary>
        /// Each AddColumn becomes one ALTER TABLE ... ADD COLUMN on a table that may already hold
        /// rows, so each new column is either nullable or given a default.
        /// </summary>
        protected override void Up( MigrationBuilder migrationBuilder )
        {
            // Nullable, so existing prediction results simply get NULL in Detail and no default
            // value is needed.
            migrationBuilder.AddColumn<string>(
                name: "Detail",
                schema: "planner",
                table: "PredictionResults",
                nullable: true
            );

            // The column is NOT NULL, and PostgreSQL cannot add such a column to a populated table
            // without a value for the existing rows. The default of true fills them, so 40
            // existing instance rows would all read IsCurrent = true afterwards.
            migrationBuilder.AddColumn<bool>(
                name: "IsCurrent",
                schema: "planner",
                table: "Ec2InstanceDefinitions",
                nullable: false,
                defaultValue: true
            );

            // Same reasoning as IsCurrent: existing rows get Memory = 0 until something updates
            // them. Npgsql maps decimal to a numeric column, so no precision is fixed here.
            migrationBuilder.AddColumn<decimal>(
                name: "Memory",
                schema: "planner",
                table: "Ec2InstanceDefinitions",
                nullable: false,
                defaultValue: 0m
            );
        }

        /// <summary>
        /// Rolls back Up. Each column is independent, so the drop order does not matter. The data
        /// in these columns is lost, and running Up again restores only the defaults (NULL, true,
        /// 0), not earlier values.
        /// </summary>
        protected override void Down( MigrationBuilder migrationBuilder )
        {
            migrationBuilder.DropColumn(
                name: "Detail",
                schema: "planner",
                table: "PredictionResults"
            );

            migrationBuilder.DropColumn(
                name: "IsCurrent",
                schema: "planner",
                table: "Ec2InstanceDefinitions"
            );

            migrationBuilder.DropColumn(
                name: "Memory",
                schema: "planner",
                table: "Ec2InstanceDefinitions"
            );
        }

        /// <summary>
        /// Entities are named by full type-name strings rather than CLR types. Each entity's
        /// properties and keys are declared first, then the derived types of each inheritance
        /// hierarchy, and last the relationships, which refer back to entities already declared.
        /// </summary>
        protected override void BuildTargetModel( ModelBuilder modelBuilder )
        {
            // The default schema makes every ToTable below resolve inside "planner". The 63
            // matches PostgreSQL's identifier length limit, which EF uses when deriving constraint
            // and index names. SerialColumn makes integer keys marked ValueGeneratedOnAdd into
            // database serial columns.
            modelBuilder
                .HasDefaultSchema("planner")
                .HasAnnotation("ProductVersion", "2.2.4-servicing-10062")
                .HasAnnotation("Relational:MaxIdentifierLength", 63)
                .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn);

            // A demand spans a start and an end period, each held as a separate month and year
            // integer. No range or ordering between the two periods is enforced here.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Calendar.Demand", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<string>("Description");

                b.Property<int>("EndMonth");

                b.Property<int>("EndYear");

                b.Property<decimal>("GrowthRate");

                b.Property<string>("Name");

                b.Property<string>("Service");

                b.Property<int>("StartMonth");

                b.Property<int>("StartYear");

                b.HasKey("Id");

                b.ToTable("Demands");
            } );

            // Name has a plain, non-unique index, so two groups may share a name. Metric below
            // uses the same shape.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Group", b =>
            {
                b.Property<string>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<string>("Name");

                b.HasKey("Id");

                b.HasIndex("Name");

                b.ToTable("Groups");
            } );

            // Table-per-hierarchy: built-in and user-defined controller definitions share
            // ControllerDefinitions, and UserDefined is both a stored column and the
            // discriminator. The unique index on (KeyId, UserDefined) allows at most two rows per
            // key. Key 7 may have one row with false and one with true, but a second true row for
            // key 7 is rejected.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseControllerDefinition", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<long>("KeyId");

                b.Property<decimal>("Overhead");

                b.Property<decimal>("TransferRate");

                b.Property<bool>("UserDefined");

                b.HasKey("Id");

                b.HasIndex("KeyId", "UserDefined")
                    .IsUnique();

                b.ToTable("ControllerDefinitions");

                b.HasDiscriminator<bool>("UserDefined");
            } );

            // Same two-variant, one-table shape as controllers, keyed by CpuDefinitionKeys with
            // the same unique (KeyId, UserDefined) pair.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseCpuDefinition", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<long>("KeyId");

                b.Property<decimal>("RelativePerformance");

                // The property is stored in a column with a different name, SpeedUpFactors. As
                // jsonb, PostgreSQL parses the text on write, so malformed JSON makes the insert
                // or update fail.
                b.Property<string>("SerializedSpeedupFactors")
                    .HasColumnName("SpeedUpFactors")
                    .HasColumnType("jsonb");

                b.Property<bool>("UserDefined");

                b.HasKey("Id");

                b.HasIndex("KeyId", "UserDefined")
                    .IsUnique();

                b.ToTable("CpuDefinitions");

                b.HasDiscriminator<bool>("UserDefined");
            } );

            // Disk definitions follow the same hierarchy pattern. CacheHitRate, Rpm, Slip and
            // UserChangeCache are nullable and may be absent on a row, while SeekTime,
            // TransferRate and Type always hold a value.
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

                b.HasIndex("KeyId", "UserDefined")
                    .IsUnique();

                b.ToTable("DiskDefinitions");

                b.HasDiscriminator<bool>("UserDefined");
            } );

            // The instance definition entity now carries IsCurrent and Memory, matching the two
            // columns Up adds. Otherwise it follows the same two-variant hierarchy and unique
            // (KeyId, UserDefined) rule as the other definitions.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseEc2InstanceDefinition", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd();

                // The model gives no default value here, so EF writes whatever the entity holds on
                // every insert. The database default of true only applies to rows present when Up
                // ran and to inserts made outside EF that omit the column.
                b.Property<bool>("IsCurrent");

                b.Property<long>("KeyId");

                // As with IsCurrent, the 0 default from Up is a database-only default. EF inserts
                // send the entity's own value.
                b.Property<decimal>("Memory");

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
            } );

            // Name is required, and (Name, Platform) is an alternate key, which becomes a unique
            // constraint. Two controller keys with the same name on the same platform number
            // cannot coexist.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.Keys.ControllerDefinitionKey", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<string>("Name")
                    .IsRequired();

                b.Property<int>("Platform");

                b.HasKey("Id");

                b.HasAlternateKey("Name", "Platform");

                b.ToTable("ControllerDefinitionKeys");
            } );

            // Uniqueness covers five columns, so the same name and platform with a different core
            // count, thread count or MHz is a distinct key row. For example, (name, 1, 4, 8, 2400)
            // and (name, 1, 4, 8, 3000) are separate rows.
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

                b.HasAlternateKey("Name", "Platform", "Cores", "Threads", "MHz");

                b.ToTable("CpuDefinitionKeys");
            } );

            // Same (Name, Platform) uniqueness as the controller keys.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.Keys.DiskDefinitionKey", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<string>("Name")
                    .IsRequired();

                b.Property<int>("Platform");

                b.HasKey("Id");

                b.HasAlternateKey("Name", "Platform");

                b.ToTable("DiskDefinitionKeys");
            } );

            // Same (Name, Platform) uniqueness as the controller and disk keys.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.Keys.Ec2InstanceDefinitionKey", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<string>("Name")
                    .IsRequired();

                b.Property<int>("Platform");

                b.HasKey("Id");

                b.HasAlternateKey("Name", "Platform");

                b.ToTable("Ec2InstanceDefinitionKeys");
            } );

            // Same shape as Group: an id, and a name with a non-unique index.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Metric", b =>
            {
                b.Property<string>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<string>("Name");

                b.HasKey("Id");

                b.HasIndex("Name");

                b.ToTable("Metrics");
            } );

            // Category, GroupId, MetricId, Path and View are all required. The alternate key lets
            // a metric appear in a given group once per Type. The separate MetricId index exists
            // because the alternate key's index leads with GroupId, so it cannot serve lookups by
            // MetricId alone.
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

                b.HasAlternateKey("GroupId", "MetricId", "Type");

                b.HasIndex("MetricId");

                b.ToTable("MetricMappings");
            } );

            // Besides the audit fields, a plan's baseline systems, events, steps and systems are
            // each stored as one jsonb document under a shorter column name, not as child tables.
            // Npgsql maps the DateTimeOffset fields to timestamptz.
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
            } );

            // JobId is nullable and indexed but takes part in no relationship in this model, so it
            // is not a foreign key. PlanId is the required link to a plan, declared further down.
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
            } );

            // The unique index on PredictionId is what enforces the one-to-one link with
            // Prediction declared further down: a second model for the same prediction is
            // rejected.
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
            } );

            // No surrogate id: the pair (KeyId, PredictionModelId) is the key, so a system key
            // joins a given model at most once. PredictionModelId gets its own index because the
            // composite key leads with KeyId.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionModelSystem", b =>
            {
                b.Property<long>("KeyId");

                b.Property<int>("PredictionModelId");

                b.Property<string>("SerializedWorkloadAttributes")
                    .HasColumnName("WorkloadAttributes")
                    .HasColumnType("jsonb");

                b.HasKey("KeyId", "PredictionModelId");

                b.HasIndex("PredictionModelId");

                b.ToTable("PredictionModelSystems");
            } );

            // PredictionId is uniquely indexed, giving at most one result per prediction.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionResult", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd();

                // Detail is the column added by Up. It is nullable text with no length limit.
                b.Property<string>("Detail");

                b.Property<string>("FailureReason");

                b.Property<string>("FailureStep");

                b.Property<int>("PredictionId");

                b.Property<string>("Status");

                b.Property<int?>("TotalSteps");

                b.HasKey("Id");

                b.HasIndex("PredictionId")
                    .IsUnique();

                b.ToTable("PredictionResults");
            } );

            // The alternate key makes a system, workload set and time window identify a single
            // row. Two requests for system S, set W, with the same StartTime and EndTime resolve
            // to the same key, while shifting EndTime by any amount creates a new one.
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

                b.HasAlternateKey("SystemId", "WorkloadSet", "StartTime", "EndTime");

                b.ToTable("PredictionSystemKeys");
            } );

            // ControllerDefinitionId is nullable so the SetNull rule further down can clear it.
            // The unique (SystemProfileId, Name) index allows many controllers per profile with
            // distinct names. PostgreSQL treats NULLs as distinct in unique indexes, so several
            // unnamed controllers on one profile are not rejected.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemControllerProfile", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<long?>("ControllerDefinitionId");

                b.Property<string>("Name");

                b.Property<string>("SerializedDiscoveredType")
                    .HasColumnName("DiscoveredType")
                    .HasColumnType("jsonb");

                b.Property<int>("Servers");

                b.Property<int>("SystemProfileId");

                b.HasKey("Id");

                b.HasIndex("ControllerDefinitionId");

                b.HasIndex("SystemProfileId", "Name")
                    .IsUnique();

                b.ToTable("SystemControllerProfile");
            } );

            // The unique index on SystemProfileId alone allows at most one CPU profile per system
            // profile, matching the one-to-one link declared further down.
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
            } );

            // Same rules as controller profiles: many per system profile, unique by name within
            // it, with a nullable link to a definition key.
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
            } );

            // Like the CPU profile, one per system profile, enforced by the unique SystemProfileId
            // index.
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
            } );

            // SystemId is not marked required, and the unique index allows one profile per system.
            // Because of PostgreSQL's NULL handling, several profiles with a NULL SystemId can
            // still coexist.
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
            } );

            // StepNumber is indexed but not unique, even within one CPU result, so nothing here
            // stops duplicate step numbers.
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
            } );

            // The class name and the table name differ: these rows live in CpuStepResults, each
            // holding a named busy value for one CPU step.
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
            } );

            // A CPU result carries only its parent link. Its content hangs below it as steps, and
            // each step holds per-workload busy values.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.CpuResult", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<int>("SystemResultId");

                b.HasKey("Id");

                b.HasIndex("SystemResultId");

                b.ToTable("CpuResults");
            } );

            // Mirrors the CPU step, except that the busy value sits on the step itself rather than
            // in a per-workload child table.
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
            } );

            // Unlike CpuResult, an IO result carries its own Name and Busy values next to its
            // steps.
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
            } );

            // Uses a 64-bit id, unlike the other result tables. ResultId points at
            // PredictionResult, not at SystemResult, and Severity is indexed for filtering.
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
            } );

            // A system result links to two parents: the prediction result that owns it, and the
            // system it describes, through SystemId.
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
            } );

            // ResultId is uniquely indexed, so a workload result has at most one Advice. The CPU
            // and IO figures are nullable, and the device list is kept as a jsonb document
            // alongside the separate AdviceDisk rows.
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

                b.HasIndex("ResultId")
                    .IsUnique();

                b.ToTable("Advice");
            } );

            // AdviceId is nullable, so a disk row may exist without an Advice. When its Advice is
            // deleted, the cascade removes it.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.AdviceDisk", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<int?>("AdviceId");

                b.Property<string>("Name");

                b.HasKey("Id");

                b.HasIndex("AdviceId");

                b.ToTable("AdviceDisk");
            } );

            // CPU and IO breakdowns share this table, told apart by BreakdownType: 0 for
            // CpuBreakdown, 1 for IoBreakdown. The Resource relationship further down uses
            // (WorkloadStepId, BreakdownType) as a principal key, which makes that pair unique. A
            // workload step can therefore hold one CPU and one IO breakdown, but not two of the
            // same type.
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

                // The discriminator column is the same BreakdownType property declared above, so
                // it is both data and part of the principal key used by Resource.
                b.HasDiscriminator<int>("BreakdownType");
            } );

            // IoBreakdownId does not hold a Breakdown Id. Together with IoBreakdownType, it
            // matches the breakdown's (WorkloadStepId, BreakdownType). A resource under the IO
            // breakdown of workload step 12 therefore stores IoBreakdownId = 12 and
            // IoBreakdownType = 1.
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

                b.HasIndex("IoBreakdownId", "IoBreakdownType");

                b.ToTable("WorkloadResources");
            } );

            // RiskScore and Throughput are nullable, so a step can exist before or without those
            // figures. As with the other step tables, StepNumber is indexed but not unique.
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
            } );

            // Name and SystemResultId are indexed separately, for lookups by workload name across
            // system results and by parent.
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
            } );

            // There is no generated id: the primary key KeyId is also the foreign key to
            // PredictionSystemKey, so each system key has at most one model input, stored as a
            // single jsonb document.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.SystemModelInput", b =>
            {
                b.Property<long>("KeyId");

                b.Property<string>("ModelInput")
                    .HasColumnType("jsonb");

                b.HasKey("KeyId");

                b.ToTable("SystemModelInputs");
            } );

            // Two system kinds share the Systems table through an integer Discriminator: 0 for
            // System and 1 for PredictionPlanSystem, as declared further down. Name is required,
            // while NormalizedName and SecondaryId have plain non-unique indexes.
            modelBuilder.Entity("Shared.EntityFramework.Entities.BaseSystem", b =>
            {
                b.Property<string>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<bool>("CapacityPlansSupported");

                b.Property<int>("Discriminator");

                b.Property<string>("Name")
                    .IsRequired();

                b.Property<string>("NormalizedName");

                b.Property<bool>("PerformanceMonitorSupported");

                b.Property<string>("Platform");

                b.Property<string>("SecondaryId");

                b.Property<int>("Type");

                b.HasKey("Id");

                b.HasIndex("NormalizedName");

                b.HasIndex("SecondaryId");

                b.ToTable("Systems");

                b.HasDiscriminator<int>("Discriminator");
            } );

            // There is no surrogate id: (Type, Name) is the primary key, so Name cannot be NULL
            // and each name is unique within a setting type.
            modelBuilder.Entity("Shared.EntityFramework.Entities.Setting", b =>
            {
                b.Property<int>("Type");

                b.Property<string>("Name");

                b.Property<string>("Value");

                b.HasKey("Type", "Name");

                b.ToTable("Settings");
            } );

            // The alternate key stops the same virtual type from being recorded twice for one
            // system.
            modelBuilder.Entity("Shared.EntityFramework.Entities.SystemVirtualType", b =>
            {
                b.Property<long>("Id")
                    .ValueGeneratedOnAdd();

                b.Property<string>("SystemId")
                    .IsRequired();

                b.Property<string>("VirtualType")
                    .IsRequired();

                b.HasKey("Id");

                b.HasAlternateKey("SystemId", "VirtualType");

                b.ToTable("SystemVirtualTypes");
            } );

            // Rows with UserDefined = false are read as ControllerDefinition, and rows with true
            // as UserDefinedControllerDefinition. Neither adds columns, so both variants share
            // exactly the base table's layout.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.ControllerDefinition", b =>
            {
                b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseControllerDefinition");


                b.HasDiscriminator().HasValue(false);
            } );

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.UserDefinedControllerDefinition", b =>
            {
                b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseControllerDefinition");


                b.HasDiscriminator().HasValue(true);
            } );

            // The same false/true split maps CpuDefinitionKeys-backed rows to CpuDefinition and
            // UserDefinedCpuDefinition.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.CpuDefinition", b =>
            {
                b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseCpuDefinition");


                b.HasDiscriminator().HasValue(false);
            } );

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.UserDefinedCpuDefinition", b =>
            {
                b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseCpuDefinition");


                b.HasDiscriminator().HasValue(true);
            } );

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.DiskDefinition", b =>
            {
                b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseDiskDefinition");


                b.HasDiscriminator().HasValue(false);
            } );

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.UserDefinedDiskDefinition", b =>
            {
                b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseDiskDefinition");


                b.HasDiscriminator().HasValue(true);
            } );

            // The same split applies to instance definitions, so the IsCurrent and Memory columns
            // added by Up belong to both variants.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.Ec2InstanceDefinition", b =>
            {
                b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseEc2InstanceDefinition");


                b.HasDiscriminator().HasValue(false);
            } );

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.UserDefinedEc2InstanceDefinition", b =>
            {
                b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseEc2InstanceDefinition");


                b.HasDiscriminator().HasValue(true);
            } );

            // Discriminator value 0. The IO variant below uses 1, and Resource rows can attach
            // only to that IO variant.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.CpuBreakdown", b =>
            {
                b.HasBaseType("Predictor.EntityFramework.Entities.Results.Workload.Breakdown");


                b.HasDiscriminator().HasValue(0);
            } );

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.IoBreakdown", b =>
            {
                b.HasBaseType("Predictor.EntityFramework.Entities.Results.Workload.Breakdown");


                b.HasDiscriminator().HasValue(1);
            } );

            // Discriminator value 1 on Systems. Plain System rows use 0.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionPlanSystem", b =>
            {
                b.HasBaseType("Shared.EntityFramework.Entities.BaseSystem");


                b.HasDiscriminator().HasValue(1);
            } );

            // Created and LastModified exist only on this derived type. Because
            // PredictionPlanSystem rows share the table without them, EF maps these columns as
            // nullable in the database even though the properties are not nullable.
            modelBuilder.Entity("Shared.EntityFramework.Entities.System", b =>
            {
                b.HasBaseType("Shared.EntityFramework.Entities.BaseSystem");

                b.Property<DateTimeOffset>("Created");

                b.Property<DateTimeOffset>("LastModified");


                b.HasDiscriminator().HasValue(0);
            } );

            // Each definition hierarchy points at its key table, and deleting a key cascades to
            // the definitions that reference it, both built-in and user-defined.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseControllerDefinition", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Hardware.Keys.ControllerDefinitionKey", "Key")
                    .WithMany()
                    .HasForeignKey("KeyId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseCpuDefinition", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Hardware.Keys.CpuDefinitionKey", "Key")
                    .WithMany()
                    .HasForeignKey("KeyId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseDiskDefinition", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Hardware.Keys.DiskDefinitionKey", "Key")
                    .WithMany()
                    .HasForeignKey("KeyId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseEc2InstanceDefinition", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Hardware.Keys.Ec2InstanceDefinitionKey", "Key")
                    .WithMany()
                    .HasForeignKey("KeyId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // A mapping depends on both its group and its metric, and deleting either one deletes
            // the mapping.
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
            } );

            // Deleting a plan deletes its predictions. The cascades below then remove each
            // prediction's model and result.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Prediction", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Plan.PredictionPlan")
                    .WithMany()
                    .HasForeignKey("PlanId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // In a one-to-one link EF must be told which side holds the foreign key. Here it is
            // PredictionModel.PredictionId, backed by the unique index declared earlier.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionModel", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Prediction")
                    .WithOne("Model")
                    .HasForeignKey("Predictor.EntityFramework.Entities.PredictionModel", "PredictionId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // Restrict means a PredictionSystemKey still used by any model system cannot be
            // deleted, while deleting the model removes its system rows.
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
            } );

            // Same one-to-one pattern as PredictionModel: deleting a prediction removes its result
            // and, through the result cascades below, its notes and system results.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionResult", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Prediction")
                    .WithOne("Result")
                    .HasForeignKey("Predictor.EntityFramework.Entities.PredictionResult", "PredictionId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // The navigation targets the derived System type. The database constraint, however,
            // references the shared Systems table, so on its own it does not check the
            // discriminator. Restrict blocks deleting a system that still has prediction keys.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionSystemKey", b =>
            {
                b.HasOne("Shared.EntityFramework.Entities.System", "System")
                    .WithMany()
                    .HasForeignKey("SystemId")
                    .OnDelete(DeleteBehavior.Restrict);
            } );

            // Despite its name, ControllerDefinitionId references ControllerDefinitionKeys, not
            // ControllerDefinitions. SetNull means deleting a key clears the link and leaves the
            // profile in place, while deleting the system profile deletes its controller profiles.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemControllerProfile", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Hardware.Keys.ControllerDefinitionKey", "ControllerDefinitionKey")
                    .WithMany()
                    .HasForeignKey("ControllerDefinitionId")
                    .HasConstraintName("FK_SystemControllerProfile_ControllerDefinitionKeys_ControllerDefinitionId")
                    .OnDelete(DeleteBehavior.SetNull);

                b.HasOne("Predictor.EntityFramework.Entities.Profile.SystemProfile")
                    .WithMany("ControllerProfiles")
                    .HasForeignKey("SystemProfileId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // Same pattern as controllers: the CPU link is cleared when its key is deleted, and
            // the profile is deleted with its system profile.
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
            } );

            // Same SetNull-on-key and cascade-on-profile rules as controller profiles.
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
            } );

            // The definition link points at Ec2InstanceDefinitionKeys and is cleared when that key
            // is deleted. The one-to-one tie to the system profile cascades.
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
            } );

            // Deleting a System removes its profile, and through the cascades above, its
            // controller, CPU, disk and instance profiles.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemProfile", b =>
            {
                b.HasOne("Shared.EntityFramework.Entities.System", "System")
                    .WithOne()
                    .HasForeignKey("Predictor.EntityFramework.Entities.Profile.SystemProfile", "SystemId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // The result tree cascades downwards. PredictionResult removes its SystemResults, each
            // SystemResult removes its CPU, IO and workload results, and those remove their steps
            // and what hangs below the steps.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Cpu.Step", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Results.CpuResult")
                    .WithMany("Steps")
                    .HasForeignKey("CpuResultId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // Per-workload CPU values go with their step.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Cpu.Workload", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Results.Cpu.Step")
                    .WithMany("Workloads")
                    .HasForeignKey("StepId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // CPU results go with their system result.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.CpuResult", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Results.SystemResult")
                    .WithMany("CpuResults")
                    .HasForeignKey("SystemResultId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // IO steps go with their IO result.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Io.Step", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Results.IoResult")
                    .WithMany("Steps")
                    .HasForeignKey("IoResultId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // IO results go with their system result.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.IoResult", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Results.SystemResult")
                    .WithMany("IoResults")
                    .HasForeignKey("SystemResultId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // Notes hang directly off the prediction result and are deleted with it.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Note", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.PredictionResult")
                    .WithMany("Notes")
                    .HasForeignKey("ResultId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // A system result is deleted together with its prediction result.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.SystemResult", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.PredictionResult")
                    .WithMany("Systems")
                    .HasForeignKey("PredictionResultId")
                    .OnDelete(DeleteBehavior.Cascade);

                // No delete rule is given, so EF's default for this optional link applies. The
                // database does not cascade, and a system still referenced by results cannot be
                // removed at the database level.
                b.HasOne("Shared.EntityFramework.Entities.BaseSystem", "System")
                    .WithMany()
                    .HasForeignKey("SystemId");
            } );

            // One-to-one: the foreign key is Advice.ResultId, and deleting the workload result
            // deletes its advice and, in turn, its disk rows.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Advice", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Results.WorkloadResult")
                    .WithOne("Advice")
                    .HasForeignKey("Predictor.EntityFramework.Entities.Results.Workload.Advice", "ResultId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // Disk rows are removed with their Advice even though AdviceId itself is nullable.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.AdviceDisk", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Results.Workload.Advice")
                    .WithMany("Disks")
                    .HasForeignKey("AdviceId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // A breakdown is deleted with its workload step. Deleting an IO breakdown then
            // cascades to its resources through the composite key below.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Breakdown", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Results.Workload.Step")
                    .WithMany("Breakdowns")
                    .HasForeignKey("WorkloadStepId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // The link runs from the resource's (IoBreakdownId, IoBreakdownType) to the
            // breakdown's (WorkloadStepId, BreakdownType), not to the breakdown's Id. The
            // constraint name is set explicitly.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Resource", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Results.Workload.IoBreakdown")
                    .WithMany("Resources")
                    .HasForeignKey("IoBreakdownId", "IoBreakdownType")
                    .HasConstraintName("FK_WorkloadResources_WorkloadBreakdowns_IoBreakdownId_IoBreakdownType")
                    .HasPrincipalKey("WorkloadStepId", "BreakdownType")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // Workload steps go with their workload result.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Step", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Results.WorkloadResult")
                    .WithMany("Steps")
                    .HasForeignKey("WorkloadResultId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // Workload results go with their system result, completing the cascade from
            // PredictionResult downwards.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.WorkloadResult", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.Results.SystemResult")
                    .WithMany("WorkloadResults")
                    .HasForeignKey("SystemResultId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );

            // Restrict, combined with the Restrict from PredictionModelSystem, means a
            // PredictionSystemKey can be deleted only once no model system or model input refers
            // to it.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.SystemModelInput", b =>
            {
                b.HasOne("Predictor.EntityFramework.Entities.PredictionSystemKey", "Key")
                    .WithOne("ModelInput")
                    .HasForeignKey("Predictor.EntityFramework.Entities.SystemModelInput", "KeyId")
                    .OnDelete(DeleteBehavior.Restrict);
            } );

            // Virtual types attach to BaseSystem, so both system kinds can have them, and they are
            // deleted with the system.
            modelBuilder.Entity("Shared.EntityFramework.Entities.SystemVirtualType", b =>
            {
                b.HasOne("Shared.EntityFramework.Entities.BaseSystem")
                    .WithMany("VirtualTypes")
                    .HasForeignKey("SystemId")
                    .OnDelete(DeleteBehavior.Cascade);
            } );
        }
    }
}
