using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Predictor.EntityFramework;

namespace Api.Server.Migrations
{
    [DbContext(typeof(PredictorContext))]
    [Migration("20180223154020_Initial")]
    public partial class Initial : Migration
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasDefaultSchema("planner")
                .HasAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.SerialColumn)
                .HasAnnotation("ProductVersion", "1.1.1");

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

                    b.HasKey("Id");

                    b.HasIndex("NormalizedName");

                    b.ToTable("Systems");

                    b.HasDiscriminator<int>("Discriminator");
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.DataSource", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasMaxLength(256);

                    b.Property<string>("Module");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasMaxLength(256);

                    b.Property<string>("NormalizedName");

                    b.Property<string>("SerializedProperties")
                        .HasColumnName("Properties")
                        .HasAnnotation("Npgsql:ColumnType", "jsonb");

                    b.HasKey("Id");

                    b.HasIndex("NormalizedName")
                        .IsUnique()
                        .HasDatabaseName("NameIndex");

                    b.ToTable("DataSources");
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Group", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.HasIndex("Name");

                    b.ToTable("Groups");
                });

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
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.BaseCpuDefinition", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<long>("KeyId");

                    b.Property<decimal>("RelativePerformance");

                    b.Property<string>("SerializedSpeedupFactors")
                        .HasColumnName("SpeedUpFactors")
                        .HasAnnotation("Npgsql:ColumnType", "jsonb");

                    b.Property<bool>("UserDefined");

                    b.HasKey("Id");

                    b.HasIndex("KeyId", "UserDefined")
                        .IsUnique();

                    b.ToTable("CpuDefinitions");

                    b.HasDiscriminator<bool>("UserDefined");
                });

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

                    b.HasAlternateKey("Name", "Platform");

                    b.ToTable("DiskDefinitionKeys");
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Metric", b =>
                {
                    b.Property<string>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<string>("Name");

                    b.HasKey("Id");

                    b.HasIndex("Name");

                    b.ToTable("Metrics");
                });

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
                });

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
                        .HasAnnotation("Npgsql:ColumnType", "jsonb");

                    b.Property<string>("SerializedEvents")
                        .HasColumnName("Events")
                        .HasAnnotation("Npgsql:ColumnType", "jsonb");

                    b.Property<string>("SerializedSteps")
                        .HasColumnName("Steps")
                        .HasAnnotation("Npgsql:ColumnType", "jsonb");

                    b.Property<string>("SerializedSystems")
                        .HasColumnName("Systems")
                        .HasAnnotation("Npgsql:ColumnType", "jsonb");

                    b.HasKey("Id");

                    b.ToTable("Plans");
                });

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

            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("PredictionId");

                    b.Property<string>("SerializedSteps")
                        .HasColumnName("Steps")
                        .HasAnnotation("Npgsql:ColumnType", "jsonb");

                    b.Property<string>("StepLabel");

                    b.HasKey("Id");

                    b.HasIndex("PredictionId")
                        .IsUnique();

                    b.ToTable("PredictionModels");
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionModelSystem", b =>
                {
                    b.Property<long>("KeyId");

                    b.Property<int>("PredictionModelId");

                    b.HasKey("KeyId", "PredictionModelId");

                    b.HasIndex("PredictionModelId");

                    b.ToTable("PredictionModelSystems");
                });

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

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemControllerProfile", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<long?>("ControllerDefinitionId");

                    b.Property<string>("Name");

                    b.Property<string>("SerializedDiscoveredType")
                        .HasColumnName("DiscoveredType")
                        .HasAnnotation("Npgsql:ColumnType", "jsonb");

                    b.Property<int>("Servers");

                    b.Property<int>("SystemProfileId");

                    b.HasKey("Id");

                    b.HasIndex("ControllerDefinitionId");

                    b.HasIndex("SystemProfileId", "Name")
                        .IsUnique();

                    b.ToTable("SystemControllerProfile");
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemCpuProfile", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<long?>("CpuDefinitionId");

                    b.Property<string>("SerializedDiscoveredType")
                        .HasColumnName("DiscoveredType")
                        .HasAnnotation("Npgsql:ColumnType", "jsonb");

                    b.Property<int>("SystemProfileId");

                    b.HasKey("Id");

                    b.HasIndex("CpuDefinitionId");

                    b.HasIndex("SystemProfileId")
                        .IsUnique();

                    b.ToTable("SystemCpuProfile");
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemDiskProfile", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<long?>("DiskDefinitionId");

                    b.Property<string>("Name");

                    b.Property<string>("SerializedDiscoveredType")
                        .HasColumnName("DiscoveredType")
                        .HasAnnotation("Npgsql:ColumnType", "jsonb");

                    b.Property<int>("Servers");

                    b.Property<int>("SystemProfileId");

                    b.HasKey("Id");

                    b.HasIndex("DiskDefinitionId");

                    b.HasIndex("SystemProfileId", "Name")
                        .IsUnique();

                    b.ToTable("SystemDiskProfile");
                });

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

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.CpuResult", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd();

                    b.Property<int>("SystemResultId");

                    b.HasKey("Id");

                    b.HasIndex("SystemResultId");

                    b.ToTable("CpuResults");
                });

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
                        .HasAnnotation("Npgsql:ColumnType", "jsonb");

                    b.Property<int>("Status");

                    b.HasKey("Id");

                    b.HasIndex("ResultId")
                        .IsUnique();

                    b.ToTable("Advice");
                });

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

                    b.HasDiscriminator<int>("BreakdownType");
                });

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
                });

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

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Setting", b =>
                {
                    b.Property<int>("Type");

                    b.Property<string>("Name");

                    b.Property<string>("Value");

                    b.HasKey("Type", "Name");

                    b.ToTable("Settings");
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.SystemModelInput", b =>
                {
                    b.Property<long>("KeyId");

                    b.Property<string>("ModelInput")
                        .HasAnnotation("Npgsql:ColumnType", "jsonb");

                    b.HasKey("KeyId");

                    b.ToTable("SystemModelInputs");
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionPlanSystem", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.BaseSystem");


                    b.ToTable("PredictionPlanSystem");

                    b.HasDiscriminator().HasValue(1);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.System", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.BaseSystem");

                    b.Property<DateTimeOffset>("Created");

                    b.Property<DateTimeOffset>("LastModified");

                    b.ToTable("System");

                    b.HasDiscriminator().HasValue(0);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.ControllerDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseControllerDefinition");


                    b.ToTable("ControllerDefinition");

                    b.HasDiscriminator().HasValue(false);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Hardware.UserDefinedControllerDefinition", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Hardware.BaseControllerDefinition");


                    b.ToTable("UserDefinedControllerDefinition");

                    b.HasDiscriminator().HasValue(true);
                });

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

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.CpuBreakdown", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Results.Workload.Breakdown");


                    b.ToTable("CpuBreakdown");

                    b.HasDiscriminator().HasValue(0);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.IoBreakdown", b =>
                {
                    b.HasBaseType("Predictor.EntityFramework.Entities.Results.Workload.Breakdown");


                    b.ToTable("IoBreakdown");

                    b.HasDiscriminator().HasValue(1);
                });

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

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Prediction", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Plan.PredictionPlan")
                        .WithMany()
                        .HasForeignKey("PlanId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionModel", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Prediction")
                        .WithOne("Model")
                        .HasForeignKey("Predictor.EntityFramework.Entities.PredictionModel", "PredictionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionModelSystem", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.PredictionSystemKey", "Key")
                        .WithMany()
                        .HasForeignKey("KeyId");

                    b.HasOne("Predictor.EntityFramework.Entities.PredictionModel", "Model")
                        .WithMany("Systems")
                        .HasForeignKey("PredictionModelId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionResult", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Prediction")
                        .WithOne("Result")
                        .HasForeignKey("Predictor.EntityFramework.Entities.PredictionResult", "PredictionId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.PredictionSystemKey", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.System", "System")
                        .WithMany()
                        .HasForeignKey("SystemId");
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemControllerProfile", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Hardware.Keys.ControllerDefinitionKey", "ControllerDefinitionKey")
                        .WithMany()
                        .HasForeignKey("ControllerDefinitionId")
                        .OnDelete(DeleteBehavior.SetNull);

                    b.HasOne("Predictor.EntityFramework.Entities.Profile.SystemProfile")
                        .WithMany("ControllerProfiles")
                        .HasForeignKey("SystemProfileId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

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

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Profile.SystemProfile", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.System", "System")
                        .WithOne()
                        .HasForeignKey("Predictor.EntityFramework.Entities.Profile.SystemProfile", "SystemId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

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

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.SystemResult", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.PredictionResult")
                        .WithMany("Systems")
                        .HasForeignKey("PredictionResultId")
                        .OnDelete(DeleteBehavior.Cascade);

                    b.HasOne("Predictor.EntityFramework.Entities.BaseSystem", "System")
                        .WithMany()
                        .HasForeignKey("SystemId");
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Advice", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.WorkloadResult")
                        .WithOne("Advice")
                        .HasForeignKey("Predictor.EntityFramework.Entities.Results.Workload.Advice", "ResultId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.AdviceDisk", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.Workload.Advice")
                        .WithMany("Disks")
                        .HasForeignKey("AdviceId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Breakdown", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.Workload.Step")
                        .WithMany("Breakdowns")
                        .HasForeignKey("WorkloadStepId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Predictor.EntityFramework.Entities.Results.Workload.Resource", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.Results.Workload.IoBreakdown")
                        .WithMany("Resources")
                        .HasForeignKey("IoBreakdownId", "IoBreakdownType")
                        .HasPrincipalKey("WorkloadStepId", "BreakdownType")
                        .OnDelete(DeleteBehavior.Cascade);
                });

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

            modelBuilder.Entity("Predictor.EntityFramework.Entities.SystemModelInput", b =>
                {
                    b.HasOne("Predictor.EntityFramework.Entities.PredictionSystemKey", "Key")
                        .WithOne("ModelInput")
                        .HasForeignKey("Predictor.EntityFramework.Entities.SystemModelInput", "KeyId");
                });
        }
    }
}
