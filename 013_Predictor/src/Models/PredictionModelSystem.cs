/*
 * Describes one system in a prediction request, with its time window, workload set name and
 * workload attributes, and checks it against live system data. Validate resolves the system and,
 * where needed, its stored profile, and reports unknown or unsupported systems. It then picks a
 * workload set, checks each workload attribute against it and, for solve validation, fills
 * ModelInput. As side effects it writes WorkloadSet, WorkloadSetValue and ModelInput on this
 * instance and registers this system, plus a host's virtual machines, with the validation context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Core.Attributes;
using Core.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Predictor.Extensions;
using Predictor.Models.Profile;
using Predictor.Services;
using Predictor.Services.Solve;
using Shared.Models;
using Shared.Services.Constraints;
using Shared.Extensions;

namespace Predictor.Models
{
    public class PredictionModelSystem : Shared.Models.System, IValidatableObject
    {
        public PredictionModelSystem()
        {
        }

        /// <summary>
        /// Copies only Id, Name, Type and Platform from the shared system; the time window keeps
        /// its construction-time defaults and the workload fields stay null.
        /// </summary>
        public PredictionModelSystem(Shared.Models.System system)
        {
            _ = system ?? throw new ArgumentNullException(nameof(system));

            Id = system.Id;
            Name = system.Name;
            Type = system.Type;
            Platform = system.Platform;
        }

        /* Validatable Properties */
        [Required]
        public DateTimeOffset? StartTime { get; set; } = DateTimeOffset.UtcNow;

        /// <summary>
        /// GreaterThanEqualTo compares against StartTime, so a zero-length window is allowed; each
        /// property reads DateTimeOffset.UtcNow on its own, so on a new instance EndTime equals or
        /// just trails StartTime.
        /// </summary>
        [Required]
        [GreaterThanEqualTo(nameof(StartTime))]
        public DateTimeOffset? EndTime { get; set; } = DateTimeOffset.UtcNow;

        /* Additional Serialized Properties */
        public string ModelInput { get; set; }

        /// <summary>
        /// Requested workload set name; the literal "&lt;NONE&gt;" asks for no set, and when this
        /// is null or empty Validate replaces it with the name of the system's set called
        /// "&lt;NONE&gt;", or with null.
        /// </summary>
        public string WorkloadSet { get; set; }

        /// <summary>
        /// Configured to accept null, in which case no workload attributes are checked; a non-null
        /// list is matched entry by entry against the resolved workload set in Validate.
        /// </summary>
        [NotEmpty(AllowNull = true)]
        public IList<WorkloadAttribute> WorkloadAttributes { get; set; }

        /* Transient Properties */
        [JsonIgnore]
        internal WorkloadSet WorkloadSetValue { get; set; }

        #region Implementation of IValidatableObject

        /// <summary>
        /// Runs as a lazy iterator: the service calls and all writes to this instance and to the
        /// context happen only as results are enumerated, and stopping early skips the remaining
        /// steps. Service calls block through GetAwaiter().GetResult(), so their failures surface
        /// from enumeration, except the virtual machine lookup, whose errors are caught below.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            _ = validationContext ?? throw new ArgumentNullException(nameof(validationContext));

            ISystemService systemService = validationContext.GetRequiredService<ISystemService>();

            // A profile is needed for every solve validation, and otherwise only when the context
            // marks this system id as needing one.
            bool requiresProfile = validationContext.IsSolveValidation() ||
                                   validationContext.RequiresSystemProfile(Id);

            SystemProfile actualSystemProfile = null;

            if (requiresProfile)
            {
                ISystemProfileService systemProfileService = validationContext.GetRequiredService<ISystemProfileService>();

                actualSystemProfile = systemProfileService.FindBySystemIdAsync(Id, !validationContext.IsSolveValidation()).GetAwaiter().GetResult();

                // A required profile is missing, so every outcome below yields an error; a found
                // system still gets a fallback profile built from the bare system, so the later
                // steps run and can add their own results.
                if (actualSystemProfile == null)
                {
                    Shared.Models.System foundSystem = systemService.FindByIdAsync(Id).GetAwaiter().GetResult();

                    if (foundSystem == null)
                    {
                        yield return new ValidationResult($"System '{validationContext.FindSystemName(Id) ?? Id}' was not found.", new[] {nameof(Id)});
                    }
                    else
                    {
                        /* Cluster */
                        if (foundSystem.IsClusterSystem())
                        {
                            yield return new ValidationResult($"Cluster system '{validationContext.FindSystemName(Id) ?? Id}' is not supported.", new[] {nameof(Id)});
                        }
                        /* Virtual Machine */
                        else if (foundSystem.IsVirtualSystem())
                        {
                            yield return new ValidationResult($"Virtual system '{validationContext.FindSystemName(Id) ?? Id}' is not supported.", new[] {nameof(Id)});
                        }
                        /* Host or Physical */
                        else
                        {
                            yield return new ValidationResult($"System '{validationContext.FindSystemName(Id) ?? Id}' is not supported.", new[] {nameof(Id)});
                        }

                        // Cloud systems get a CloudSystemProfile and all others get a
                        // PhysicalSystemProfile, each holding only the found system and no
                        // hardware details.
                        SystemProfile systemProfile = foundSystem.IsCloudSystem() ? (SystemProfile) new CloudSystemProfile() {System = foundSystem} : new PhysicalSystemProfile() {System = foundSystem};
                        actualSystemProfile = systemProfile;
                    }
                }
            }
            else
            {
                // With no profile required the system is only looked up: clusters and virtual
                // machines are reported and get no profile, so every later step is skipped for
                // them, while other found systems get a bare profile.
                Shared.Models.System foundSystem = systemService.FindByIdAsync(Id).GetAwaiter().GetResult();

                if (foundSystem != null)
                {
                    /* Cluster */
                    if (foundSystem.IsClusterSystem())
                    {
                        yield return new ValidationResult($"Cluster system '{validationContext.FindSystemName(Id) ?? Id}' is not supported.", new[] {nameof(Id)});
                    }
                    /* Virtual Machine */
                    else if (foundSystem.IsVirtualSystem())
                    {
                        yield return new ValidationResult($"Virtual system '{validationContext.FindSystemName(Id) ?? Id}' is not supported.", new[] {nameof(Id)});
                    }
                    /* Host or Physical */
                    else
                    {
                        SystemProfile systemProfile = foundSystem.IsCloudSystem() ? (SystemProfile) new CloudSystemProfile() {System = foundSystem} : new PhysicalSystemProfile() {System = foundSystem};
                        actualSystemProfile = systemProfile;
                    }
                }
                else
                {
                    yield return new ValidationResult($"System '{validationContext.FindSystemName(Id) ?? Id}' was not found.", new[] {nameof(Id)});
                }
            }

            // Null here means the system was not found, or was a cluster or virtual machine
            // rejected in the no-profile path; in that case no context entry is added.
            if (actualSystemProfile != null)
            {
                // A null StartTime or EndTime becomes default(DateTimeOffset), the earliest
                // representable instant, in the interval passed to the service lookups.
                TimeInterval timeInterval = new TimeInterval
                {
                    StartTime = StartTime ?? default,
                    EndTime = EndTime ?? default
                };

                /* Include Virtual Machines */
                if (actualSystemProfile.System.IsHostSystem())
                {
                    // Registers each virtual machine of a host as a separate context entry whose
                    // Hosts list holds this host's id; any exception is logged and swallowed, so
                    // validation continues with fewer virtual machines or none.
                    try
                    {
                        IList<ISystem> virtualMachines = null;

                        if (!validationContext.IsSolveValidation())
                        {
                            virtualMachines = validationContext.FindPlanVirtualMachines(actualSystemProfile.System.Id).Cast<ISystem>().ToList();
                        }
                        
                        // An empty plan list counts the same as no list, and solve validation
                        // never consults the plan, so in both cases the service lookup for the
                        // interval is used.
                        if (virtualMachines == null || !virtualMachines.Any())
                        {
                            virtualMachines = systemService.GetVirtualMachinesForSystemAsync(actualSystemProfile.System.Id, timeInterval).GetAwaiter().GetResult().Cast<ISystem>().ToList();
                        }

                        foreach (ISystem vm in virtualMachines)
                        {
                            validationContext.AddSystem(new SolveModelContextSystem(vm)
                            {
                                Hosts = new List<string>() {actualSystemProfile.System.Id}
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        validationContext.GetRequiredService<ILoggerFactory>().CreateLogger<PredictionModelSystem>()
                                         .LogError($"Unable to get virtual machines for system '{validationContext.FindSystemName(actualSystemProfile.System.Id) ?? actualSystemProfile.System.Id}' while validating solve model.", ex);
                    }
                }

                /* Workload Set */
                if (!string.IsNullOrEmpty(WorkloadSet))
                {
                    // Outside solve validation a named set is looked for in the plan first, then
                    // through the service for this system and interval.
                    WorkloadSet workloadSet = null;

                    if (!validationContext.IsSolveValidation())
                    {
                        workloadSet = validationContext.FindPlanWorkloadSet(actualSystemProfile.System.Id);
                    }

                    if (workloadSet == null)
                    {
                        workloadSet = systemService.GetWorkloadSetForSystemAsync(actualSystemProfile.System, WorkloadSet, timeInterval).GetAwaiter().GetResult();
                        
                    }

                    if (workloadSet == null)
                    {
                        // Set to null if the user explicitly requested no workload set
                        if (WorkloadSet == "<NONE>")
                        {
                            WorkloadSetValue = null;
                        }
                        else
                        {
                            yield return new ValidationResult($"Workload set '{WorkloadSet}' was not found for system '{validationContext.FindSystemName(Id) ?? Id}'.",
                                                              new[] {nameof(WorkloadSet)});
                        }
                    }
                    else
                    {
                        WorkloadSetValue = workloadSet;
                    }
                }
                else
                {
                    IList<WorkloadSet> workloadSets = systemService.GetWorkloadSetsForSystemAsync(actualSystemProfile.System, timeInterval).GetAwaiter().GetResult();

                    WorkloadSetValue = workloadSets.FirstOrDefault(x => string.Equals("<NONE>", x.Name, StringComparison.OrdinalIgnoreCase));

                    WorkloadSet = WorkloadSetValue?.Name;
                }

                /* Workloads */
                if (WorkloadAttributes != null)
                {
                    // Builds the member name of each error, so an unmatched second entry is
                    // reported as "WorkloadAttributes[1]".
                    int workloadIndex = 0;

                    foreach (WorkloadAttribute workload in WorkloadAttributes)
                    {
                        // An attribute fails when no set was resolved, when the set has no
                        // workloads, or when no workload name equals its Name ignoring case; with
                        // no set, every attribute is reported, as a missing virtual machine on
                        // hosts and as a missing workload elsewhere.
                        if (WorkloadSetValue?.Workloads == null ||
                            WorkloadSetValue.Workloads.All(x => !string.Equals(x.Name, workload.Name, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            /* Host */
                            if (actualSystemProfile.System.IsHostSystem())
                            {
                                yield return new ValidationResult($"Virtual machine '{workload.Name}' was not found on host system '{validationContext.FindSystemName(Id) ?? Id}'.",
                                                                  new[] {$"{nameof(WorkloadAttributes)}[{workloadIndex}]"});
                            }
                            /* Other */
                            else
                            {
                                yield return new ValidationResult($"Workload '{workload.Name}' was not found in the selected workload set for system '{validationContext.FindSystemName(Id) ?? Id}'.",
                                                                  new[] {$"{nameof(WorkloadAttributes)}[{workloadIndex}]"});
                            }
                        }

                        ++workloadIndex;
                    }
                }

                /* Get Model Input */
                if (validationContext.IsSolveValidation())
                {
                    // Only solve validation fetches model input, using the system, the same
                    // null-defaulted window and the final WorkloadSet name; otherwise ModelInput
                    // keeps its incoming value.
                    IPredictionService predictionService = validationContext.GetRequiredService<IPredictionService>();

                    // Must run before the context entry below is built, because that entry copies
                    // ModelInput; when a profile was required the entry also carries CPU,
                    // controllers and disks for a physical profile, or instance and disks for a
                    // cloud one, with unnamed items skipped and duplicate names collapsed.
                    ModelInput = predictionService.GetModelInputAsync(actualSystemProfile.System,
                                                                      new TimeInterval {StartTime = StartTime ?? default(DateTimeOffset), EndTime = EndTime ?? default(DateTimeOffset)},
                                                                      WorkloadSet).GetAwaiter().GetResult();
                }

                /* Profile */
                if (requiresProfile)
                {
                    /* Physical System Profile */
                    if (actualSystemProfile is PhysicalSystemProfile systemProfile)
                    {
                        /* Physical System Profile */
                        validationContext.AddSystem(new SolveModelContextSystem(actualSystemProfile.System)
                        {
                            WorkloadSet = WorkloadSetValue,
                            Cpu = systemProfile.Cpu,
                            Controllers = systemProfile.Controllers?.Where(x => x.Name != null).DistinctBy(x => x.Name).ToDictionary(x => x.Name, x => x),
                            Disks = systemProfile.Disks?.Where(x => x.Name != null).DistinctBy(x => x.Name).ToDictionary(x => x.Name, x => x),
                            ModelInput = ModelInput
                        });
                    }
                    else
                    {
                        /* Cloud System Profile */
                        validationContext.AddSystem(new SolveModelContextSystem(actualSystemProfile.System)
                        {
                            WorkloadSet = WorkloadSetValue,
                            Instance = ((CloudSystemProfile)actualSystemProfile).Instance,
                            Disks = actualSystemProfile.Disks?.Where(x => x.Name != null).DistinctBy(x => x.Name).ToDictionary(x => x.Name, x => x),
                            ModelInput = ModelInput
                        });
                    }
                }
                else
                {
                    /* Default System Profile */
                    validationContext.AddSystem(new SolveModelContextSystem(actualSystemProfile.System)
                    {
                        WorkloadSet = WorkloadSetValue,
                        ModelInput = ModelInput
                    });
                }
            }
        }

        #endregion
    }
}
