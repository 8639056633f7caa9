/*
 * Maps the prediction domain onto a relational schema through an Entity Framework Core context.
 * The context covers plans, predictions and their models, nested result trees, hardware definition
 * catalogues and per-system hardware profiles. The constructor checks and keeps the injected
 * connection strings and store options. OnConfiguring uses those connection strings only when no
 * provider was set up beforehand. OnModelCreating lets the shared base model build first, then
 * adds the schema, keys, discriminators, JSON columns, auto-includes and delete rules on top of
 * it. The cascade chains decide how far a delete spreads, and the Restrict and SetNull links
 * decide what a delete keeps.
 */
using System;
using AutoMapper;
using Core.EntityFramework.Configuration;
using Extensions;
using Extensions.EntityFramework;
using Extensions.EntityFramework.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Predictor.EntityFramework.Entities;
using Predictor.EntityFramework.Entities.Calendar;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Hardware.Keys;
using Predictor.EntityFramework.Entities.Plan;
using Predictor.EntityFramework.Entities.Profile;
using Predictor.EntityFramework.Entities.Results;
using Predictor.EntityFramework.Entities.Results.Workload;
using Shared.EntityFramework;
using Shared.EntityFramework.Entities;

namespace Predictor.EntityFramework
{
    /// <summary>
    /// Inherits from SharedContext and passes it the same three constructor arguments, so the
    /// shared entities such as BaseSystem come from the base model and are refined here.
    /// </summary>
    public class PredictorContext : SharedContext
    {
        /// <summary>
        /// Read by OnConfiguring, where it supplies a connection when the injected options set no
        /// provider.
        /// </summary>
        private readonly IOptions<ConnectionStringsOptions> _connectionStrings;
        /// <summary>
        /// Read by OnModelCreating for the default schema name.
        /// </summary>
        private readonly IDbContextOptions _storeOptions;
        
        /// <summary>
        /// The base constructor runs before this body, so it receives the arguments before these
        /// null checks throw ArgumentNullException.
        /// </summary>
        public PredictorContext(IOptions<ConnectionStringsOptions> connectionStrings, IDbContextOptions contextOptions, DbContextOptions<PredictorContext> options)
            : base(connectionStrings, contextOptions, options)
        {
            if (connectionStrings == null) 
                throw new ArgumentNullException(nameof(connectionStrings));
            
            if (contextOptions == null) 
                throw new ArgumentNullException(nameof(contextOptions));
            
            _connectionStrings = connectionStrings;
            _storeOptions = contextOptions;
        }

        /// <summary>
        /// Each property calls Set&lt;T&gt;() on every access instead of holding a field. Sets for
        /// a derived type return only rows with that type's discriminator value.
        /// </summary>
        public DbSet<PredictionPlan> Plans => Set<PredictionPlan>();
        public DbSet<Prediction> Predictions => Set<Prediction>();
        public DbSet<PredictionResult> PredictionResults => Set<PredictionResult>();
        public DbSet<Note> Notes => Set<Note>();
        public DbSet<SystemResult> SystemResults => Set<SystemResult>();
        public DbSet<PredictionPlanSystem> PlanSystems => Set<PredictionPlanSystem>();
        public DbSet<WorkloadResult> WorkloadResults => Set<WorkloadResult>();
        public DbSet<CpuResult> CpuResults => Set<CpuResult>();
        public DbSet<IoResult> IoResults => Set<IoResult>();
        public DbSet<Step> WorkloadSteps => Set<Step>();
        public DbSet<Breakdown> WorkloadBreakdowns => Set<Breakdown>();
        public DbSet<Resource> WorkloadResources => Set<Resource>();
        public DbSet<Advice> Advice => Set<Advice>();
        public DbSet<Group> Groups => Set<Group>();
        public DbSet<Metric> Metrics => Set<Metric>();
        public DbSet<MetricMapping> MetricMappings => Set<MetricMapping>();
        public DbSet<CpuDefinitionKey> CpuDefinitionKeys => Set<CpuDefinitionKey>();
        /// <summary>
        /// Returns both built-in and user-defined CPU definitions, because both share the
        /// CpuDefinitions table and differ only by the UserDefined discriminator. The same pattern
        /// holds for the disk, controller and instance sets below.
        /// </summary>
        public DbSet<BaseCpuDefinition> AllCpuDefinitions => Set<BaseCpuDefinition>();
        public DbSet<CpuDefinition> CpuDefinitions => Set<CpuDefinition>();
        public DbSet<UserDefinedCpuDefinition> UserDefinedCpuDefinitions => Set<UserDefinedCpuDefinition>();
        public DbSet<DiskDefinitionKey> DiskDefinitionKeys => Set<DiskDefinitionKey>();
        public DbSet<BaseDiskDefinition> AllDiskDefinitions => Set<BaseDiskDefinition>();
        public DbSet<DiskDefinition> DiskDefinitions => Set<DiskDefinition>();
        public DbSet<UserDefinedDiskDefinition> UserDefinedDiskDefinitions => Set<UserDefinedDiskDefinition>();
        public DbSet<ControllerDefinitionKey> ControllerDefinitionKeys => Set<ControllerDefinitionKey>();
        public DbSet<BaseControllerDefinition> AllControllerDefinitions => Set<BaseControllerDefinition>();
        public DbSet<ControllerDefinition> ControllerDefinitions => Set<ControllerDefinition>();
        public DbSet<UserDefinedControllerDefinition> UserDefinedControllerDefinitions => Set<UserDefinedControllerDefinition>();
        public DbSet<InstanceDefinitionKey> InstanceDefinitionKeys => Set<InstanceDefinitionKey>();
        public DbSet<BaseInstanceDefinition> AllInstanceDefinitions => Set<BaseInstanceDefinition>();
        public DbSet<InstanceDefinition> InstanceDefinitions => Set<InstanceDefinition>();
        public DbSet<UserDefinedInstanceDefinition> UserDefinedInstanceDefinitions => Set<UserDefinedInstanceDefinition>();
        public DbSet<SystemProfile> SystemProfiles => Set<SystemProfile>();
        public DbSet<SystemModelInput> SystemModelInputs => Set<SystemModelInput>();
        public DbSet<Demand> Demands => Set<Demand>();
        public DbSet<JobSystemData> JobSystemDatas => Set<JobSystemData>();

        /// <summary>
        /// Sets up a connection only when the injected DbContextOptions left the builder
        /// unconfigured. In that case it looks up the connection under the name "PredictorContext".
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (!optionsBuilder.IsConfigured && _connectionStrings != null)
            {
                optionsBuilder.ConfigureConnection(_connectionStrings, nameof(PredictorContext));
            }

            // Runs after the fallback connection is applied, so the base class sees the builder in
            // its final state.
            base.OnConfiguring(optionsBuilder);
        }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            // Runs first so the shared entities exist before this method changes them; a later
            // setting on the same entity replaces the earlier one.
            base.OnModelCreating(builder);

            // Applies the schema only for non-SQLite providers and only when Schema has
            // non-whitespace text; otherwise tables keep the provider's default schema.
            if (!Database.ProviderName.IsSqlite() && !string.IsNullOrWhiteSpace(_storeOptions.Schema))
                builder.HasDefaultSchema(_storeOptions.Schema);

            // Stores both system kinds in one table, told apart by an integer: 0 for the shared
            // System and 1 for PredictionPlanSystem. Changing these numbers would make existing
            // rows load as the wrong type.
            builder.Entity<BaseSystem>(x =>
            {
                x.HasDiscriminator<int>("Discriminator")
                    .HasValue<Shared.EntityFramework.Entities.System>(0)
                    .HasValue<PredictionPlanSystem>(1);
            });

            // Links each prediction to a plan without a navigation property. Deleting a plan
            // cascades to its predictions and, through them, to their models and results.
            builder.Entity<Prediction>(x =>
            {
                x.HasKey(p => p.Id);
                x.HasIndex(p => p.JobId);

                x.HasOne<PredictionPlan>()
                    .WithMany()
                    .HasForeignKey(p => p.PlanId)
                    .OnDelete(DeleteBehavior.Cascade);
            });

            builder.Entity<PredictionModel>(x =>
            {
                x.HasKey(p => p.Id);
                // The Steps column has the PostgreSQL type jsonb, so this mapping assumes an
                // Npgsql database, unlike the Advice mapping, which checks the provider.
                x.Property(p => p.SerializedSteps).HasColumnName("Steps").HasColumnType("jsonb");

                // One-to-one: the foreign key PredictionId lives on PredictionModel, and the
                // Prediction reaches it through its Model navigation.
                x.HasOne<Prediction>()
                    .WithOne(p => p.Model)
                    .HasForeignKey<PredictionModel>(p => p.PredictionId)
                    .OnDelete(DeleteBehavior.Cascade);
                
                x.ToTable("PredictionModels");
            });

            builder.Entity<PredictionSystemKey>(x =>
            {
                x.HasKey(p => p.Id);
                // Makes the combination of system, workload set and time window unique. Entity
                // Framework also refuses to change key values on a row that has been saved, so
                // these four fields are fixed once the row is stored.
                x.HasAlternateKey(p => new { p.SystemId, p.WorkloadSet, p.StartTime, p.EndTime });

                // With Restrict, a system cannot be deleted while any prediction key still refers
                // to it.
                x.HasOne(p => p.System)
                    .WithMany()
                    .HasForeignKey(p => p.SystemId)
                    .OnDelete(DeleteBehavior.Restrict);

                x.ToTable("PredictionSystemKeys");
            });

            builder.Entity<PredictionModelSystem>(x =>
            {
                // The composite key allows one row per pair of system key and prediction model;
                // saving the same pair twice breaks the primary key.
                x.HasKey(p => new{ p.KeyId, p.PredictionModelId });

                x.HasOne(p => p.Key)
                    .WithMany()
                    .HasForeignKey(p => p.KeyId)
                    .OnDelete(DeleteBehavior.Restrict);
                
                // The property SerializedWorkloadAttributes is stored in a jsonb column named
                // WorkloadAttributes.
                x.Property(p => p.SerializedWorkloadAttributes).HasColumnName("WorkloadAttributes").HasColumnType("jsonb");

                x.ToTable("PredictionModelSystems");
            });

            builder.Entity<SystemModelInput>(x =>
            {
                // The primary key is also the foreign key to PredictionSystemKey, so each key has
                // at most one model input and both share the same Id.
                x.HasKey(p => p.KeyId);

                x.HasOne(p => p.Key)
                    .WithOne(p => p.ModelInput)
                    .HasForeignKey<SystemModelInput>(p => p.KeyId)
                    .OnDelete(DeleteBehavior.Restrict);
                
                // The whole ModelInput value is stored as a single jsonb column instead of
                // separate columns.
                x.Property(p => p.ModelInput).HasColumnType("jsonb");

                x.ToTable("SystemModelInputs");
            });

            builder.Entity<Note>(x =>
            {
                x.HasKey(p => p.Id);

                // Notes hang off a result through ResultId and are deleted with it. The Severity
                // index below is not unique.
                x.HasOne<PredictionResult>()
                    .WithMany(p => p.Notes)
                    .HasForeignKey(p => p.ResultId)
                    .OnDelete(DeleteBehavior.Cascade);

                x.HasIndex(p => p.Severity);
                
                x.ToTable("PredictionResultNotes");
            });

            builder.Entity<PredictionResult>(x =>
            {
                x.HasKey(p => p.Id);

                // One-to-one with Prediction, with the foreign key PredictionId on the result
                // side, as with PredictionModel.
                x.HasOne<Prediction>()
                    .WithOne(p => p.Result)
                    .HasForeignKey<PredictionResult>(p => p.PredictionId)
                    .OnDelete(DeleteBehavior.Cascade);

                x.ToTable("PredictionResults");
            });

            // A system result has three child collections, each keyed by its own SystemResultId
            // column. All three cascade, so deleting one SystemResult also removes its workload,
            // CPU and IO results.
            builder.Entity<SystemResult>(x =>
            {
                x.HasKey(p => p.Id);

                x.HasOne<PredictionResult>()
                    .WithMany(p => p.Systems)
                    .HasForeignKey(p => p.PredictionResultId)
                    .OnDelete(DeleteBehavior.Cascade);

                // Cascade chain example: deleting a plan removes its Predictions, then each
                // PredictionResult, its SystemResults, their WorkloadResults, those results'
                // Steps, the steps' Breakdowns and finally the IO breakdown Resources.
                x.HasMany(p => p.WorkloadResults)
                    .WithOne()
                    .HasForeignKey(p => p.SystemResultId)
                    .OnDelete(DeleteBehavior.Cascade);

                x.HasMany(p => p.CpuResults)
                    .WithOne()
                    .HasForeignKey(p => p.SystemResultId)
                    .OnDelete(DeleteBehavior.Cascade);

                x.HasMany(p => p.IoResults)
                    .WithOne()
                    .HasForeignKey(p => p.SystemResultId)
                    .OnDelete(DeleteBehavior.Cascade);
                
                x.ToTable("SystemResults");
            });

            builder.Entity<WorkloadResult>(x =>
            {
                x.HasKey(p => p.Id);
                
                x.HasIndex(p => p.Name);
                
                // The foreign key ResultId is on Advice, so each workload result has at most one
                // advice row, removed with it.
                x.HasOne(p => p.Advice)
                    .WithOne()
                    .HasForeignKey<Advice>(k => k.ResultId)
                    .OnDelete(DeleteBehavior.Cascade);
                
                x.ToTable("WorkloadResults");

                // Results are read whole by the result stores, which project them without includes.
                x.Navigation(p => p.Steps).AutoInclude();
            });
            
            // Advice and AdviceDisk set no foreign key property, so Entity Framework creates a
            // shadow one by convention. Advice sets no table name, so the DbSet name Advice is
            // used.
            builder.Entity<Advice>(x =>
            {
                x.HasKey(p => p.Id);
                
                x.HasMany(p => p.Disks)
                    .WithOne()
                    .OnDelete(DeleteBehavior.Cascade);

                // Picks jsonb on Npgsql and the type name "String" on any other provider, so the
                // same model can target a non-PostgreSQL store.
                x.Property(p => p.SerializedDevices)
                    .HasColumnName("Devices")
                    .HasColumnType(Database.IsNpgsql() ? "jsonb" : "String");
            });
            
            builder.Entity<AdviceDisk>(x =>
            {
                x.HasKey(p => p.Id);

                x.ToTable("AdviceDisk");
            });

            builder.Entity<Step>(x =>
            {
                x.HasKey(p => p.Id);

                // This StepNumber index is not unique, so several steps, each under a different
                // workload result, can share the same number.
                x.HasIndex(p => p.StepNumber);

                x.HasOne<WorkloadResult>()
                    .WithMany(p => p.Steps)
                    .HasForeignKey(p => p.WorkloadResultId)
                    .OnDelete(DeleteBehavior.Cascade);
                
                // Together with the auto-include of Steps on WorkloadResult, loading a workload
                // result also loads its steps and their breakdowns without explicit Include calls.
                x.Navigation(p => p.Breakdowns).AutoInclude();

                x.ToTable("WorkloadSteps");
            });
            
            builder.Entity<Breakdown>(x =>
            {
                x.HasKey(p => p.Id);

                // CPU and IO breakdowns share one table, told apart by an integer BreakdownType: 0
                // is CPU and 1 is IO.
                x.HasDiscriminator<int>("BreakdownType")
                    .HasValue<CpuBreakdown>(0)
                    .HasValue<IoBreakdown>(1);
                
                x.HasOne<Step>()
                    .WithMany(p => p.Breakdowns)
                    .HasForeignKey(p => p.WorkloadStepId)
                    .OnDelete(DeleteBehavior.Cascade);
            });

            builder.Entity<CpuBreakdown>();
            
            builder.Entity<IoBreakdown>(x =>
            {
                // Resources point at their IO breakdown through the pair (WorkloadStepId,
                // BreakdownType), not through Id. That makes the pair an alternate key, so a step
                // can hold at most one breakdown of each type. For example, resources under the IO
                // breakdown of step 7 carry IoBreakdownId 7 and IoBreakdownType 1.
                x.HasMany(p => p.Resources)
                    .WithOne()
                    .HasForeignKey(p => new
                    {
                        IoBreakdownId = p.IoBreakdownId,
                        IoBreakdownType = p.IoBreakdownType
                    })
                    .HasPrincipalKey(p => new
                    {
                        WorkloadStepId = p.WorkloadStepId,
                        BreakdownType = p.BreakdownType
                    })
                    .OnDelete(DeleteBehavior.Cascade)
                    .HasConstraintName("FK_WorkloadResources_WorkloadBreakdowns_IoBreakdownId_IoBreakdownType");
            });

            builder.Entity<CpuResult>(x =>
            {
                x.HasKey(p => p.Id);
                
                // Steps are loaded automatically. The CPU step type also auto-includes its
                // Workloads, so loading a CPU result also loads two levels below it.
                x.HasMany(p => p.Steps)
                    .WithOne()
                    .HasForeignKey(p => p.CpuResultId)
                    .OnDelete(DeleteBehavior.Cascade);
                x.Navigation(p => p.Steps).AutoInclude();
            });
            
            // Uses the full name because the unqualified name Step here refers to the workload
            // step type in Entities.Results.Workload.
            builder.Entity<Entities.Results.Cpu.Step>(x =>
            {
                x.HasKey(p => p.Id);

                x.HasIndex(p => p.StepNumber);
                
                // Each CPU step owns its workload rows through StepId; deleting the step deletes
                // them.
                x.HasMany(p => p.Workloads)
                    .WithOne()
                    .HasForeignKey(p => p.StepId)
                    .OnDelete(DeleteBehavior.Cascade);
                x.Navigation(p => p.Workloads).AutoInclude();
                
                x.ToTable("CpuSteps");
            });

            builder.Entity<Entities.Results.Cpu.Workload>(x =>
            {
                x.HasKey(p => p.Id);
                
                // The table name CpuStepResults differs from the type name Workload.
                x.ToTable("CpuStepResults");
            });

            builder.Entity<IoResult>(x =>
            {
                x.HasKey(p => p.Id);

                // IO steps load automatically with their IO result and are deleted with it through
                // IoResultId.
                x.HasMany(p => p.Steps)
                    .WithOne()
                    .HasForeignKey(p => p.IoResultId)
                    .OnDelete(DeleteBehavior.Cascade);
                x.Navigation(p => p.Steps).AutoInclude();
            });
            
            // Stored in its own IoSteps table, separate from both the workload and CPU step
            // tables.
            builder.Entity<Entities.Results.Io.Step>(x =>
            {
                x.HasKey(p => p.Id);

                x.HasIndex(p => p.StepNumber);
                
                x.ToTable("IoSteps");
            });

            builder.Entity<Resource>(x =>
            {
                x.HasKey(p => p.Id);
            });

            builder.Entity<Group>(x =>
            {
                x.HasKey(p => p.Id);

                // Lookups by name are indexed but not unique, so duplicate group names are
                // allowed.
                x.HasIndex(p => p.Name);
            });

            builder.Entity<Metric>(x =>
            {
                x.HasKey(p => p.Id);
                
                x.HasIndex(p => p.Name);
            });
            
            builder.Entity<MetricMapping>(x =>
            {
                x.HasKey(p => p.Id);
                // Allows only one mapping per group, metric and type. Deleting either the metric
                // or the group removes its mappings.
                x.HasAlternateKey(p => new { p.GroupId, p.MetricId, p.Type });

                x.HasOne(p => p.Metric)
                    .WithMany()
                    .HasForeignKey(p => p.MetricId)
                    .OnDelete(DeleteBehavior.Cascade);

                x.HasOne(p => p.Group)
                    .WithMany()
                    .HasForeignKey(p => p.GroupId)
                    .OnDelete(DeleteBehavior.Cascade);
            });

            builder.Entity<CpuDefinitionKey>(x =>
            {
                x.HasKey(p => p.Id);
                // A CPU key is identified by all five fields together. Two CPUs with the same name
                // and platform but different core counts become separate keys.
                x.HasAlternateKey(p => new
                {
                    p.Name,
                    p.Platform,
                    p.Cores,
                    p.Threads,
                    p.MHz
                });
            });

            builder.Entity<BaseCpuDefinition>(x =>
            {
                x.HasKey(p => p.Id);

                // The relationship sets no delete behavior, so Entity Framework's default for this
                // foreign key applies.
                x.HasOne(p => p.Key)
                    .WithMany()
                    .HasForeignKey(p => p.KeyId);

                // Built-in and user-defined CPU definitions share the CpuDefinitions table, told
                // apart by the boolean UserDefined column.
                x.HasDiscriminator<bool>("UserDefined")
                    .HasValue<CpuDefinition>(false)
                    .HasValue<UserDefinedCpuDefinition>(true);
                
                // The index names columns as strings because UserDefined exists only as a
                // discriminator column. It allows one built-in and one user-defined definition per
                // key: for key 5, rows (5,false) and (5,true) are allowed, but a second (5,true)
                // is rejected.
                x.HasIndex("KeyId", "UserDefined").IsUnique();
                
                // IsUserDefined is not stored, since the discriminator column already records
                // this.
                x.Ignore(p => p.IsUserDefined);

                // The property SerializedSpeedupFactors is stored in a jsonb column spelled
                // SpeedUpFactors.
                x.Property(p => p.SerializedSpeedupFactors).HasColumnName("SpeedUpFactors").HasColumnType("jsonb");
                
                x.ToTable("CpuDefinitions");
            });
            
            builder.Entity<DiskDefinitionKey>(x =>
            {
                x.HasKey(p => p.Id);
                // Disk keys are unique by name and platform only, unlike CPU keys.
                x.HasAlternateKey(p => new
                {
                    p.Name,
                    p.Platform
                });
            });
            
            builder.Entity<BaseDiskDefinition>(x =>
            {
                x.HasKey(p => p.Id);

                x.HasOne(p => p.Key)
                    .WithMany()
                    .HasForeignKey(p => p.KeyId);

                // Uses the same UserDefined discriminator, unique index and ignored IsUserDefined
                // setup as the CPU definitions.
                x.HasDiscriminator<bool>("UserDefined")
                    .HasValue<DiskDefinition>(false)
                    .HasValue<UserDefinedDiskDefinition>(true);
                
                x.HasIndex("KeyId", "UserDefined").IsUnique();
                
                x.Ignore(p => p.IsUserDefined);

                x.ToTable("DiskDefinitions");
            });
            
            builder.Entity<ControllerDefinitionKey>(x =>
            {
                x.HasKey(p => p.Id);
                x.HasAlternateKey(p => new
                {
                    p.Name,
                    p.Platform
                });
            });
            
            builder.Entity<BaseControllerDefinition>(x =>
            {
                x.HasKey(p => p.Id);

                x.HasOne(p => p.Key)
                    .WithMany()
                    .HasForeignKey(p => p.KeyId);

                // Follows the same discriminator and uniqueness rules as the CPU and disk
                // definitions.
                x.HasDiscriminator<bool>("UserDefined")
                    .HasValue<ControllerDefinition>(false)
                    .HasValue<UserDefinedControllerDefinition>(true);
                
                x.HasIndex("KeyId", "UserDefined").IsUnique();

                x.Ignore(p => p.IsUserDefined);

                x.ToTable("ControllerDefinitions");
            });
            
            builder.Entity<InstanceDefinitionKey>(x =>
            {
                x.HasKey(p => p.Id);
                x.HasAlternateKey(p => new
                {
                    p.Name,
                    p.Platform
                });
                
                x.ToTable("InstanceDefinitionKeys");
            });
            
            builder.Entity<BaseInstanceDefinition>(x =>
            {
                x.HasKey(p => p.Id);

                // Gives the foreign key constraint a fixed name instead of the generated one.
                x.HasOne(p => p.Key)
                    .WithMany()
                    .HasForeignKey(p => p.KeyId)
                    .HasConstraintName("FK_InstanceDefinitions_InstanceDefinitionKeys_KeyId");

                x.HasDiscriminator<bool>("UserDefined")
                    .HasValue<InstanceDefinition>(false)
                    .HasValue<UserDefinedInstanceDefinition>(true);
                
                x.HasIndex("KeyId", "UserDefined").IsUnique();
                
                x.Ignore(p => p.IsUserDefined);

                // Speed-up factors are stored as jsonb, as for CPU definitions.
                x.Property(p => p.SerializedSpeedupFactors).HasColumnName("SpeedUpFactors").HasColumnType("jsonb");


                x.ToTable("InstanceDefinitions");
            });

            builder.Entity<PredictionPlan>(x =>
            {
                x.ToTable("Plans");
                
                x.HasKey(p => p.Id);

                // The four collections are stored as jsonb columns under shorter names. Jobs is
                // not mapped, so it is never saved or loaded by this context.
                x.Property(p => p.SerializedSteps).HasColumnName("Steps").HasColumnType("jsonb");
                x.Property(p => p.SerializedSystems).HasColumnName("Systems").HasColumnType("jsonb");
                x.Property(p => p.SerializedEvents).HasColumnName("Events").HasColumnType("jsonb");
                x.Property(p => p.SerializedBaselineSystems).HasColumnName("BaselineSystems").HasColumnType("jsonb");
                x.Ignore(p => p.Jobs);
                // The database default applies when Entity Framework leaves the column out of an
                // insert, which it does when Status holds its CLR default.
                x.Property(p => p.Status)
                    .HasDefaultValue(Predictor.Models.Plan.StatusType.Unknown);
            });

            builder.Entity<SystemProfile>(x =>
            {
                x.HasKey(p => p.Id);

                // Each profile belongs to one system through SystemId, and deleting the system
                // deletes the profile.
                x.HasOne(p => p.System)
                    .WithOne()
                    .HasForeignKey<SystemProfile>(p => p.SystemId)
                    .OnDelete(DeleteBehavior.Cascade);

                // The CPU and instance profiles keep their foreign key SystemProfileId, so each
                // profile has at most one of each. All four child profile kinds are deleted with
                // the SystemProfile.
                x.HasOne(p => p.CpuProfile)
                    .WithOne()
                    .HasForeignKey<SystemCpuProfile>(p => p.SystemProfileId)
                    .OnDelete(DeleteBehavior.Cascade);
                
                x.HasOne(p => p.InstanceProfile)
                    .WithOne()
                    .HasForeignKey<SystemInstanceProfile>(p => p.SystemProfileId)
                    .OnDelete(DeleteBehavior.Cascade)
                    .HasConstraintName("FK_SystemInstanceProfile_SystemProfiles_SystemProfileId");
                
                x.HasMany(p => p.ControllerProfiles)
                    .WithOne(p => p.SystemProfile)
                    .HasForeignKey(p => p.SystemProfileId)
                    .OnDelete(DeleteBehavior.Cascade);
                
                x.HasMany(p => p.DiskProfiles)
                    .WithOne(p => p.SystemProfile)
                    .HasForeignKey(p => p.SystemProfileId)
                    .OnDelete(DeleteBehavior.Cascade);
            });
            
            builder.Entity<SystemCpuProfile>(x =>
            {
                x.HasKey(p => p.Id);

                // CpuDefinitionId refers to the CPU definition key table, not the definitions
                // table. SetNull clears it when that key is deleted, so the profile survives with
                // no CPU key.
                x.HasOne(p => p.CpuDefinitionKey)
                    .WithMany()
                    .HasForeignKey(p => p.CpuDefinitionId)
                    .OnDelete(DeleteBehavior.SetNull);

                x.Property(p => p.SerializedDiscoveredType).HasColumnName("DiscoveredType").HasColumnType("jsonb");
            });

            builder.Entity<SystemControllerProfile>(x =>
            {
                x.HasKey(p => p.Id);
                // A controller name can appear only once within a system profile.
                x.HasIndex(p => new
                {
                    p.SystemProfileId,
                    p.Name
                }).IsUnique();

                // When the definition key is deleted, the profile keeps its row and its
                // ControllerDefinitionId becomes null.
                x.HasOne(p => p.ControllerDefinitionKey)
                    .WithMany()
                    .HasForeignKey(p => p.ControllerDefinitionId)
                    .OnDelete(DeleteBehavior.SetNull)
                    .HasConstraintName("FK_SystemControllerProfile_ControllerDefinitionKeys_ControllerDefinitionId");

                x.Property(p => p.SerializedDiscoveredType).HasColumnName("DiscoveredType").HasColumnType("jsonb");
            });

            builder.Entity<SystemDiskProfile>(x =>
            {
                x.HasKey(p => p.Id);
                // Disk names are unique per system profile, as for controllers.
                x.HasIndex(p => new
                {
                    p.SystemProfileId,
                    p.Name
                }).IsUnique();
                
                // Deleting a disk key clears DiskDefinitionId instead of deleting the disk
                // profile.
                x.HasOne(p => p.DiskDefinitionKey)
                    .WithMany()
                    .HasForeignKey(p => p.DiskDefinitionId)
                    .OnDelete(DeleteBehavior.SetNull);

                x.Property(p => p.SerializedDiscoveredType).HasColumnName("DiscoveredType").HasColumnType("jsonb");
            });

            builder.Entity<SystemInstanceProfile>(x =>
            {
                x.HasKey(p => p.Id);

                // Sets the column name for InstanceDefinitionId explicitly.
                x.Property(p => p.InstanceDefinitionId).HasColumnName("InstanceDefinitionId");
                
                // Deleting the instance key clears InstanceDefinitionId.
                x.HasOne(p => p.InstanceDefinitionKey)
                    .WithMany()
                    .HasForeignKey(p => p.InstanceDefinitionId)
                    .OnDelete(DeleteBehavior.SetNull)
                    .HasConstraintName("FK_SystemInstanceProfile_InstanceDefinitionKeys_InstanceDefinitionId");

                x.Property(p => p.SerializedDiscoveredType).HasColumnName("DiscoveredType").HasColumnType("jsonb");

                // The table name is singular, unlike most tables in this model.
                x.ToTable("SystemInstanceProfile");
            });

            builder.Entity<Demand>(x =>
            {
                x.HasKey(p => p.Id);

                // New demands default to PerStepCompound in the database whenever Entity Framework
                // leaves the GrowthType column out of an insert.
                x.Property(p => p.GrowthType)
                    .HasDefaultValue(Predictor.Models.Calendar.GrowthType.PerStepCompound);
            });
        }// OnModelCreating() Method
    }// PredictorContext Class
}// Predictor.EntityFramework Namespace
