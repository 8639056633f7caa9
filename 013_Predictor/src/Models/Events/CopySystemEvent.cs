/*
 * Validates a copy of one system into several new ones and registers each copy as a new system in
 * the validation context. Unlike the change events, this runs without any validation-type check.
 * The source must exist and must not be a cluster system. Each target in Systems is then added as
 * a new context system linked back to the source. Non-virtual copies take the source's platform,
 * type and hardware, and host copies also add their listed virtual machines. Virtual copies are
 * added under their host and recorded as a workload on it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Extensions;
using Predictor.Extensions;
using Predictor.Services.Solve;
using Shared.Extensions;

namespace Predictor.Models.Events
{
    public class CopySystemEvent : PredictionEvent
    {
        [Required]
        public PredictionEventSystem System { get; set; }

        /// <summary>
        /// Between 1 and 1000 target systems; each entry becomes a separate new context system.
        /// </summary>
        [Required]
        [MinLength(1)]
        [MaxLength(1000)]
        public IList<PredictionEventSystem> Systems { get; set; }

        public override EventType Type => EventType.CopySystem;

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (validationContext == null) throw new ArgumentNullException(nameof(validationContext));

            if (System == null)
            {
                yield return new ValidationResult("System is required.", new[] { nameof(System) });
            }
            else
            {
                var system = validationContext.FindSystem(System);

                if (system == null)
                {
                    var systemName = validationContext.FindSystemName(System.Id) ?? System.Id;
                    yield return new ValidationResult($"System '{systemName}' was not found for the event.", new[] { nameof(System) });
                }
                else if (system.IsClusterSystem())
                {
                    var systemName = validationContext.FindSystemName(System.Id) ?? System.Id;
                    yield return new ValidationResult($"Event cannot be applied to cluster system '{systemName}'.", new[] { nameof(System) });
                }
                else
                {
                    System = new PredictionEventSystem(system);

                    // A null list means nothing is copied and no error is yielded here.
                    if (Systems != null)
                    {
                        foreach (var s in Systems)
                        {
                            if (!s.IsVirtualSystem())
                            {
                                // Overwrites the target's platform and type with the source's
                                // values.
                                s.Platform = system.Platform;
                                s.Type = system.Type;

                                // The controller and disk maps are new dictionaries, so adding or
                                // removing entries on the copy leaves the source's maps as they
                                // are. Hosts reuses the source's value, and the CPU and workload
                                // set go through Copy.
                                validationContext.AddSystem(new SolveModelContextSystem(s)
                                {
                                    IsNewSystem = true,
                                    Hosts = system.Hosts,
                                    Controllers = system.Controllers == null ? null : new Dictionary<string, Models.Profile.ControllerProfile>(system.Controllers),
                                    Disks = system.Disks == null ? null : new Dictionary<string, Models.Profile.DiskProfile>(system.Disks),
                                    Cpu = system.Cpu?.Copy(),
                                    WorkloadSet = system.WorkloadSet?.Copy(),
                                    SourceSystem = system
                                });

                                // Virtual machines listed under a copied host are added as new
                                // systems on their own Host value, with no source system set.
                                if (s is PredictionEventHostSystem host && host.VirtualMachines != null)
                                {
                                    foreach (var vm in host.VirtualMachines)
                                    {
                                        validationContext.AddSystem(new SolveModelContextSystem(vm)
                                        {
                                            IsNewSystem = true,
                                            Hosts = new List<string>() { vm.Host }
                                        });
                                    }
                                }
                            }
                            else
                            {
                                validationContext.AddSystem(new SolveModelContextSystem(s)
                                {
                                    IsNewSystem = true,
                                    Hosts = new List<string>() { s.Host },
                                    SourceSystem = system
                                });

                                // For a virtual copy, the host is looked up by the copy's Host; if
                                // it is not found, no workload is added and no error is reported.
                                var hostSystem = validationContext.FindSystem(s.Host);

                                if (hostSystem != null)
                                {
                                    // A host with no workload set gets an empty placeholder set
                                    // named "<NONE>", so the copy can be added to its list.
                                    if (hostSystem.WorkloadSet == null)
                                    {
                                        hostSystem.WorkloadSet = new Shared.Models.WorkloadSet()
                                        {
                                            Name = "<NONE>",
                                            Workloads = new List<Shared.Models.Workload>()
                                        };
                                    }

                                    // The copy appears on its host as a workload named after the
                                    // copy and pointing back at the source system.
                                    hostSystem.WorkloadSet.Workloads.Add(new SolveModelContextWorkload()
                                    {
                                        Name = s.Name,
                                        SourceSystem = system
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
