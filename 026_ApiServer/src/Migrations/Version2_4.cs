/*
 * Adds the Demands table to the planner schema and describes, for Entity Framework Core, the whole
 * database model as it stands once that table exists. Up creates the table with a PostgreSQL
 * serial key, and Down drops it again, so applying and reverting the migration are exact inverses.
 * BuildTargetModel restates every entity, key, index, inheritance discriminator and relationship
 * of PredictorContext, including the new Demand entity, whose columns must match those Up creates.
 * Up and Down change only the Demands table; the other entities are described but neither created
 * nor altered here.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Predictor.EntityFramework;

namespace Api.Server.Migrations
{
    [DbContext(typeof(PredictorContext))]
    [Migration("20190329180703_Version2_4")]
    public partial class Version2_4 : Migration
    {
        /// <summary>
        /// Applies the migration by creating a single table. On a database that already has
        /// planner.Demands, the plain CREATE TABLE fails instead of altering the existing table.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The operation names the planner schema itself, separately from the model's default
            // schema. Id is a non-null serial column, so PostgreSQL numbers new rows from its
            // sequence. The three text columns allow null, while GrowthRate and the four month and
            // year columns are non-null. No range check is placed on the month columns, so a value
            // such as 13 is accepted by the database.
            migrationBuilder.CreateTable(
                name: "Demands",
                schema: "planner",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.SerialColumn),
                    Name = table.Column<string>(nullable: true),
                    Description = table.Column<string>(nullable: true),
                    Service = table.Column<string>(nullable: true),
                    GrowthRate = table.Column<decimal>(nullable: false),
                    StartMonth = table.Column<int>(nullable: false),
                    StartYear = table.Column<int>(nullable: false),
                    EndMonth = table.Column<int>(nullable: false),
                    EndYear = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // The constraint is named PK_Demands. Down removes it together with the table.
                    table.PrimaryKey("PK_Demands", x => x.Id);
                });
        }

        /// <summary>
        /// Reverts Up by dropping planner.Demands, which loses every stored demand row. A plain
        /// DROP TABLE fails if the table is already absent.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Demands",
                schema: "planner");
        }

        /// <summary>
        /// Describes the full model that EF Core associates with the database once this migration
        /// has been applied. Entity types are named by strings, so this description does not depend
        /// on the CLR classes keeping their current shape.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // planner becomes the default schema for every table below, which is why no block
            // names a schema. The SerialColumn strategy turns integer keys marked
            // ValueGeneratedOnAdd into serial columns. The 63-character identifier limit matches
            // PostgreSQL, and EF shortens longer names that it derives.
            modelBuilder
                .HasDefaultSchema("planner")
                .HasAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.SerialColumn)
                .HasAnnotation("ProductVersion", "2.2.3-servicing-35854")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // Must mirror the columns Up creates: the same nine properties, with Id as the key, in
            // table Demands. A property added here without a matching column in Up would leave the
            // recorded model and the real table out of step.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Calendar.Demand", b =>
                {
                    // Under the default SerialColumn strategy, this key is filled in by the
                    // database on insert, matching the serial column created in Up.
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
                });

            // Group uses a string primary key. Name is indexed but not unique, so two groups may
            // share a name.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Group", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.HasIndex("Name");

                    b.ToTable("Groups");
                });

            // Built-in and user-defined controller definitions share the ControllerDefinitions
            // table and are told apart by the UserDefined column. KeyId points at a
            // ControllerDefinitionKey row, so a definition's identity lives in the key, while this
            // row holds Overhead and TransferRate.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseControllerDefinition", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<long>("KeyId");

                    b.Property<decimal>("Overhead");

                    b.Property<decimal>("TransferRate");

                    b.Property<bool>("UserDefined");

                    b.HasKey("Id");

                    // The unique index on (KeyId, UserDefined) allows at most two rows per key:
                    // one with UserDefined false and one with true. For key 5, a built-in row (5,
                    // false) and a user row (5, true) may coexist, but a second (5, true) row is
                    // rejected.
                    b.HasIndex("KeyId", "UserDefined")
                        .IsUnique();

                    b.ToTable("ControllerDefinitions");

                    // UserDefined doubles as the table-per-hierarchy discriminator. The
                    // derived-type blocks further down map false to ControllerDefinition and true
                    // to UserDefinedControllerDefinition, so flipping this flag on a row changes
                    // which type EF materialises.
                    b.HasDiscriminator<bool>("UserDefined");
                });

            // CPU definitions follow the same layout as controller definitions: one shared table,
            // two types and the (KeyId, UserDefined) uniqueness rule.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseCpuDefinition", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<long>("KeyId");

                    b.Property<decimal>("RelativePerformance");

                    // The string property SerializedSpeedupFactors is stored in a jsonb column
                    // named SpeedUpFactors. PostgreSQL parses jsonb on write, so text that is not
                    // valid JSON is rejected by the database.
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

            // Disk definitions use the same discriminator and uniqueness rule. CacheHitRate, Rpm,
            // Slip and UserChangeCache are nullable and may be left empty. SeekTime, TransferRate
            // and Type are always present.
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
                });

            // EC2 instance definitions combine CPU-style fields (RelativePerformance and the jsonb
            // speed-up factors) with VCpus, ThreadsPerCore and TransferRate. They keep the same
            // false/true discriminator split and the same unique (KeyId, UserDefined) index.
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

            // Key rows carry the identity that hardware definitions point at. Name is required
            // because it is part of the alternate key (Name, Platform), whose columns must be
            // non-null and unique as a pair. Definitions still reference a key through its
            // surrogate Id, not through this pair.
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

                    // For CPUs the alternate key also includes Cores, Threads and MHz. One name on
                    // one platform can therefore appear several times: the same name with 8 cores
                    // and with 16 cores gives two distinct keys, while repeating all five values
                    // is rejected.
                    b.HasAlternateKey("Name", "Platform", "Cores", "Threads", "MHz");

                    b.ToTable("CpuDefinitionKeys");
                });

            // Disk keys, like controller and EC2 keys, are unique on (Name, Platform) alone.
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
                });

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
                });

            // Metric mirrors Group: a string primary key and a non-unique index on Name.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Metric", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.HasIndex("Name");

                    b.ToTable("Metrics");
                });

            // Links a Group to a Metric under a Type value. Category, GroupId, MetricId, Path and
            // View are all required.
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

                    // The alternate key makes each (GroupId, MetricId, Type) combination unique,
                    // so a group can map the same metric once per Type value. The index behind
                    // this key starts with GroupId and already serves that foreign key, which is
                    // why only MetricId gets a separate index.
                    b.HasAlternateKey("GroupId", "MetricId", "Type");

                    b.HasIndex("MetricId");

                    b.ToTable("MetricMappings");
                });

            // A plan keeps its systems, baseline systems, events and steps as jsonb documents in
            // its own row rather than in child tables. Each Serialized* property maps to a column
            // named without that prefix. CreatedAt and ModifiedAt are non-null, while CreatedBy
            // and ModifiedBy may be null.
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

            // Each prediction belongs to one plan through PlanId. JobId is nullable and indexed,
            // but no relationship in this model uses it.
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

            // The unique index on PredictionId makes a model one-to-one with its prediction,
            // matching the WithOne relationship configured further down. Its steps are held as
            // jsonb in a column named Steps.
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

            // Has no surrogate key. The pair (KeyId, PredictionModelId) is the primary key, so a
            // given system key appears at most once in each prediction model. KeyId leads the
            // primary-key index, so only PredictionModelId needs its own index.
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
                });

            // One result per prediction, enforced by the unique PredictionId index. Status is
            // plain text, TotalSteps is nullable, and FailureReason and FailureStep are both
            // optional.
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

            // Identifies one system's workload set over a time window. The alternate key
            // (SystemId, WorkloadSet, StartTime, EndTime) rejects a second row with the same four
            // values. A window that differs in even one timestamp counts as a new key.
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
                });

            // A system profile may hold several controller profiles. ControllerDefinitionId is a
            // nullable long which, as configured below, refers to a ControllerDefinitionKey row.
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

                    // Controller names are unique within one system profile. Name is nullable, and
                    // PostgreSQL treats nulls as distinct in unique indexes, so several unnamed
                    // controllers can share a profile.
                    b.HasIndex("SystemProfileId", "Name")
                        .IsUnique();

                    b.ToTable("SystemControllerProfile");
                });

            // Unlike controllers and disks, a system profile has at most one CPU profile, enforced
            // by the unique SystemProfileId index.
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

            // Disk profiles mirror controller profiles. There can be many per system profile,
            // names must be unique within it, and each has an optional link to a
            // DiskDefinitionKey.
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

            // EC2 instance profiles mirror CPU profiles: there is at most one per system profile,
            // and each has an optional link to an Ec2InstanceDefinitionKey.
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

            // The unique index on SystemId gives each system at most one profile. LastModified is
            // nullable, so a profile may have no modification time.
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

            // CPU steps are indexed by StepNumber as well as by their parent CpuResult. Nothing
            // makes StepNumber unique within one result.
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

            // Each Cpu.Workload row stores a named Busy value for one CPU step, in the table
            // CpuStepResults.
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

            // CpuResult holds only its link to a SystemResult. Its figures live in the steps and
            // workloads beneath it.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.CpuResult", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("SystemResultId");

                    b.HasKey("Id");

                    b.HasIndex("SystemResultId");

                    b.ToTable("CpuResults");
                });

            // I/O steps store a Busy value per step number under an IoResult. That IoResult also
            // carries its own Busy value and a Name.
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

            // Notes attach to a PredictionResult through ResultId and are indexed by Severity. Id
            // is a long here, unlike most other result tables.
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

            // SystemResult sits between a prediction result and its CPU, I/O and workload results.
            // SystemId is a nullable string that points at BaseSystem, so a result can name either
            // kind of row stored in Systems.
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

            // The six CPU and I/O decimal fields are nullable, while Code, ProblemStep and Status
            // are always set. Devices is stored as jsonb, alongside the separate AdviceDisk child
            // rows.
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

                    // The unique ResultId index makes advice one-to-one with a workload result.
                    b.HasIndex("ResultId")
                        .IsUnique();

                    b.ToTable("Advice");
                });

            // AdviceId is nullable, so a disk row can exist without an advice. When it does have
            // one, the relationship below cascades deletes to it.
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

            // CPU and I/O breakdowns share WorkloadBreakdowns, each with a Delay and Service
            // value, and every breakdown belongs to one workload step.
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

                    // BreakdownType is the integer discriminator: 0 selects CpuBreakdown and 1
                    // selects IoBreakdown. The pair (WorkloadStepId, BreakdownType) also serves as
                    // the principal key for resources, which makes it unique, so each workload
                    // step holds at most one breakdown of each type.
                    b.HasDiscriminator<int>("BreakdownType");
                });

            // A resource reaches its I/O breakdown through two columns rather than the breakdown's
            // Id. For example, IoBreakdownId 42 with IoBreakdownType 1 matches the breakdown whose
            // WorkloadStepId is 42 and BreakdownType is 1, not the breakdown whose Id is 42.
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

                    // The composite index covers both foreign-key columns, in the same order as
                    // the principal key they match.
                    b.HasIndex("IoBreakdownId", "IoBreakdownType");

                    b.ToTable("WorkloadResources");
                });

            // Workload steps carry optional RiskScore and Throughput values and are indexed by
            // StepNumber and by their parent WorkloadResult.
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

            // Workload results are indexed by Name as well as by SystemResultId, so rows for one
            // workload name can be found across systems.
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

            // KeyId is both the primary key and the foreign key to PredictionSystemKey. Each key
            // therefore has at most one model input, and no separate id sequence is used.
            // ModelInput is stored as jsonb.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.SystemModelInput", b =>
                {
                    b.Property<long>("KeyId");

                    b.Property<string>("ModelInput")
                        .HasColumnType("jsonb");

                    b.HasKey("KeyId");

                    b.ToTable("SystemModelInputs");
                });

            // Both kinds of system share the Systems table. Name is required, while NormalizedName
            // and SecondaryId are indexed but not unique.
            modelBuilder.Entity("Shared.EntityFramework.Entities.BaseSystem", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<bool>("CapacityPlansSupported");

                    // The integer discriminator picks the CLR type: 0 for System and 1 for
                    // PredictionPlanSystem, as set in the derived-type blocks below.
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
                });

            // Settings have no surrogate key. (Type, Name) is the primary key, so a name appears
            // once per Type, and inserting a second row with the same pair fails instead of adding
            // a row.
            modelBuilder.Entity("Shared.EntityFramework.Entities.Setting", b =>
                {
                    b.Property<int>("Type");

                    b.Property<string>("Name");

                    b.Property<string>("Value");

                    b.HasKey("Type", "Name");

                    b.ToTable("Settings");
                });

            // A system's virtual types are unique per system through the alternate key (SystemId,
            // VirtualType), and both columns are required.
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
                });

            // The derived-type blocks bind each discriminator value to a CLR type. For all four
            // hardware hierarchies, false selects the built-in type and true selects the
            // user-defined one.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.ControllerDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseControllerDefinition");

                    b.HasDiscriminator().HasValue(false);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.UserDefinedControllerDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseControllerDefinition");

                    b.HasDiscriminator().HasValue(true);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.CpuDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseCpuDefinition");

                    b.HasDiscriminator().HasValue(false);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.UserDefinedCpuDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseCpuDefinition");

                    b.HasDiscriminator().HasValue(true);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.DiskDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseDiskDefinition");

                    b.HasDiscriminator().HasValue(false);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.UserDefinedDiskDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseDiskDefinition");

                    b.HasDiscriminator().HasValue(true);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.Ec2InstanceDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseEc2InstanceDefinition");

                    b.HasDiscriminator().HasValue(false);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.UserDefinedEc2InstanceDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseEc2InstanceDefinition");

                    b.HasDiscriminator().HasValue(true);
                });

            // Breakdown discriminator 0 is the CPU type and 1 is the I/O type. Only the I/O type
            // can own resources, as configured below.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.CpuBreakdown", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Results.Workload.Breakdown");

                    b.HasDiscriminator().HasValue(0);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.IoBreakdown", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Results.Workload.Breakdown");

                    b.HasDiscriminator().HasValue(1);
                });

            // PredictionPlanSystem is discriminator 1 in Systems and adds no properties of its
            // own.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionPlanSystem", b =>
                {
                    b.HasBaseType("Shared.EntityFramework.Entities.BaseSystem");

                    b.HasDiscriminator().HasValue(1);
                });

            // System is discriminator 0. It adds Created and LastModified, which belong to this
            // derived type even though they are stored in the shared Systems table.
            modelBuilder.Entity("Shared.EntityFramework.Entities.System", b =>
                {
                    b.HasBaseType("Shared.EntityFramework.Entities.BaseSystem");

                    b.Property<DateTimeOffset>("Created");

                    b.Property<DateTimeOffset>("LastModified");

                    b.HasDiscriminator().HasValue(0);
                });

            // The relationship blocks start here. Deleting a hardware definition key cascades to
            // every definition that uses it, built-in or user-defined; the CPU, disk and EC2
            // blocks that follow behave the same way.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseControllerDefinition", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Hardware.Keys.ControllerDefinitionKey", "Key")
                        .WithMany()
                        .HasForeignKey("KeyId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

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

            // Both links are required and cascade, so deleting a Group or a Metric removes every
            // mapping that uses it.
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

            // Deleting a plan removes its predictions. From there the cascades below continue
            // through the model, its model systems, the result, its notes and system results, and
            // every CPU, I/O, workload, advice, breakdown and resource row beneath them.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Prediction", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Plan.PredictionPlan")
                        .WithMany()
                        .HasForeignKey("PlanId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // WithOne names Model as the navigation on Prediction. The string-typed HasForeignKey
            // marks PredictionModel as the dependent side that holds PredictionId.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionModel", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Prediction")
                        .WithOne("Model")
                        .HasForeignKey("Predictor.EntityFramework.Entities.PredictionModel", "PredictionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionModelSystem", b =>
                {
                    // Restrict blocks deleting a PredictionSystemKey while any model system still
                    // references it, so such keys must outlive the models that use them.
                    b.HasOne("Predictor.EntityFramework.Entities.PredictionSystemKey", "Key")
                        .WithMany()
                        .HasForeignKey("KeyId")
                        .OnDelete(DeleteBehavior.Restrict);

                    // Deleting a prediction model removes its model-system rows along with it.
                    b.HasOne("Predictor.EntityFramework.Entities.PredictionModel", "Model")
                        .WithMany("Systems")
                        .HasForeignKey("PredictionModelId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Result is the navigation on Prediction. The cascade removes the result, and from
            // there its notes and system results.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionResult", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Prediction")
                        .WithOne("Result")
                        .HasForeignKey("Predictor.EntityFramework.Entities.PredictionResult", "PredictionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Restrict means a System that any PredictionSystemKey still references cannot be
            // deleted until those keys are removed. This relationship targets the derived System
            // type, not BaseSystem.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionSystemKey", b =>
                {
                    b.HasOne("Shared.EntityFramework.Entities.System", "System")
                        .WithMany()
                        .HasForeignKey("SystemId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemControllerProfile", b =>
                {
                    // SetNull clears ControllerDefinitionId when the referenced key is deleted and
                    // keeps the profile. The constraint name is given explicitly instead of being
                    // derived from the table and column names.
                    b.HasOne("Predictor.EntityFramework.Entities.Hardware.Keys.ControllerDefinitionKey", "ControllerDefinitionKey")
                        .WithMany()
                        .HasForeignKey("ControllerDefinitionId")
                        .HasConstraintName("FK_SystemControllerProfile_ControllerDefinitionKeys_ControllerDefinitionId")
                        .OnDelete(DeleteBehavior.SetNull);

                    // Deleting a system profile removes all of its controller profiles.
                    b.HasOne("Predictor.EntityFramework.Entities.Profile.SystemProfile")
                        .WithMany("ControllerProfiles")
                        .HasForeignKey("SystemProfileId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The CPU profile follows the same pattern: SetNull toward its definition key and
            // cascade from its system profile, but as a one-to-one through the CpuProfile
            // navigation.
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

            // Disk profiles use SetNull toward DiskDefinitionKey and cascade from their system
            // profile, as a one-to-many through DiskProfiles.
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

            // The EC2 profile pairs SetNull toward its key, under an explicit constraint name,
            // with a one-to-one cascade from its system profile through Ec2InstanceProfile.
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

            // Deleting a System cascades to its profile, and through the blocks above to every
            // controller, CPU, disk and EC2 profile under it. The Restrict rule on
            // PredictionSystemKey can still block that same deletion.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemProfile", b =>
                {
                    b.HasOne("Shared.EntityFramework.Entities.System", "System")
                        .WithOne()
                        .HasForeignKey("Predictor.EntityFramework.Entities.Profile.SystemProfile", "SystemId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The CPU chain cascades from SystemResult to CpuResult to Cpu.Step to Cpu.Workload,
            // so deleting a system result clears all CPU detail beneath it.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Cpu.Step", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.CpuResult")
                        .WithMany("Steps")
                        .HasForeignKey("CpuResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Cpu.Workload", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.Cpu.Step")
                        .WithMany("Workloads")
                        .HasForeignKey("StepId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.CpuResult", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.SystemResult")
                        .WithMany("CpuResults")
                        .HasForeignKey("SystemResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // The I/O chain cascades the same way, from SystemResult to IoResult to Io.Step.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Io.Step", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.IoResult")
                        .WithMany("Steps")
                        .HasForeignKey("IoResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.IoResult", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.SystemResult")
                        .WithMany("IoResults")
                        .HasForeignKey("SystemResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting a prediction result removes its notes.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Note", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.PredictionResult")
                        .WithMany("Notes")
                        .HasForeignKey("ResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // A system result is owned by its prediction result, which deletes it by cascade, and
            // it may also name a system.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.SystemResult", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.PredictionResult")
                        .WithMany("Systems")
                        .HasForeignKey("PredictionResultId")
                        .OnDelete(DeleteBehavior.Cascade);

                    // No delete behaviour is set and SystemId is nullable, so this link is
                    // optional and follows EF's default for optional relationships rather than
                    // cascading.
                    b.HasOne("Shared.EntityFramework.Entities.BaseSystem", "System")
                        .WithMany()
                        .HasForeignKey("SystemId");
                });

            // Advice is one-to-one with a workload result through the Advice navigation and is
            // deleted along with it.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Advice", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.WorkloadResult")
                        .WithOne("Advice")
                        .HasForeignKey("Predictor.EntityFramework.Entities.Results.Workload.Advice", "ResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting an advice removes its disk rows.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.AdviceDisk", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.Workload.Advice")
                        .WithMany("Disks")
                        .HasForeignKey("AdviceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting a workload step removes its breakdowns of both types.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Breakdown", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.Workload.Step")
                        .WithMany("Breakdowns")
                        .HasForeignKey("WorkloadStepId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Resource", b =>
                {
                    // The foreign key is the pair (IoBreakdownId, IoBreakdownType), and the
                    // principal key is (WorkloadStepId, BreakdownType), which EF therefore treats
                    // as an alternate key on WorkloadBreakdowns. Deleting a breakdown cascades to
                    // the resources that match both values.
                    b.HasOne("Predictor.EntityFramework.Entities.Results.Workload.IoBreakdown")
                        .WithMany("Resources")
                        .HasForeignKey("IoBreakdownId", "IoBreakdownType")
                        .HasConstraintName("FK_WorkloadResources_WorkloadBreakdowns_IoBreakdownId_IoBreakdownType")
                        .HasPrincipalKey("WorkloadStepId", "BreakdownType")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Deleting a workload result removes its steps, and through them their breakdowns and
            // resources.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Step", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.WorkloadResult")
                        .WithMany("Steps")
                        .HasForeignKey("WorkloadResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.WorkloadResult", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.SystemResult")
                        .WithMany("WorkloadResults")
                        .HasForeignKey("SystemResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            // Restrict means a PredictionSystemKey with a model input cannot be deleted while that
            // input exists. Together with the Restrict rule on model systems, removing a key
            // requires clearing both kinds of dependent first.
            modelBuilder.Entity("Predictor.EntityFramework.Entities.SystemModelInput", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.PredictionSystemKey", "Key")
                        .WithOne("ModelInput")
                        .HasForeignKey("Predictor.EntityFramework.Entities.SystemModelInput", "KeyId")
                        .OnDelete(DeleteBehavior.Restrict);
                });

            // Virtual types belong to BaseSystem, so they are deleted by cascade when a system row
            // of either kind is deleted.
            modelBuilder.Entity("Shared.EntityFramework.Entities.SystemVirtualType", b =>
                {
                    b.HasOne("Shared.EntityFramework.Entities.BaseSystem")
                        .WithMany("VirtualTypes")
                        .HasForeignKey("SystemId")
                        .OnDelete(DeleteBehavior.Cascade);
                });
#pragma warning restore 612, 618
        }
    }
}
