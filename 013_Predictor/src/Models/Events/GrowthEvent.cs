/*
 * Models a growth prediction event that can be limited to chosen physical systems, workloads and
 * virtual machines, where null means every one in the context. Validate acts only when the context
 * is in validation mode. It first resolves the listed systems and rejects virtual and cluster
 * systems, noting whether any host and any non-host physical system were chosen. Those two flags
 * decide whether Workloads and VirtualMachines may be given at all. Systems and VirtualMachines
 * are then rewritten to hold only the accepted entries.
 */
using AutoMapper;
using Core.Attributes;
using Newtonsoft.Json;
using Predictor.Extensions;
using Predictor.Models.Validation;
using Predictor.Services.Solve;
using Shared.Extensions;
using Shared.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Predictor.Models.Events
{
    public class GrowthEvent : PredictionEvent, ISystemsEvent, IWorkloadEvent, IVirtualMachinesEvent
    {
        [NotEmpty(AllowNull = true, ErrorMessage = "At least 1 system is required, or use NUll for all systems.")]
        [ItemsNotNull]
        public IList<PredictionEventSystem> Systems { get; set; }

        [NotEmpty(AllowNull = true, ErrorMessage = "At least 1 workload is required, or use NULL for all workloads.")]
        [ItemsNotNull]
        public IList<string> Workloads { get; set; }


        [NotEmpty(AllowNull = true, ErrorMessage = "At least 1 virtual machine is required, or use NULL for all virtual machines.")]
        [ItemsNotNull]
        [JsonIgnore]
        public IList<PredictionEventSystem> VirtualMachines { get; set; }

        /// <summary>
        /// Serialized under the JSON name "VirtualMachines" as names only, since the system list
        /// itself is ignored by JSON.
        /// </summary>
        [JsonProperty("VirtualMachines")]
        public IList<string> SerializedVirtualMachines
        {
            get
            {
                var raw = VirtualMachines;
                // A null list stays null rather than becoming empty, so "all virtual machines"
                // survives serialization.
                return raw?.Select(x => x.Name).ToList();
            }
        }

        [Required]
        public decimal GrowthRate { get; set; }

        public bool RemoveGrowthAfterStep { get; set; }

        /// <summary>
        /// A step index, so it is limited to zero or more.
        /// </summary>
        [Core.Attributes.Range(0, Int32.MaxValue)]
        public int BaseGrowthOnStep { get; set; }

        [Required]
        public override EventType Type => EventType.Growth;

        /// <summary>
        /// This is an iterator, so nothing here runs until the results are enumerated. That
        /// includes the null-argument check and the reassignment of Systems and VirtualMachines,
        /// which only happens once enumeration reaches those statements.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (validationContext == null)
                throw new ArgumentNullException(nameof(validationContext));

            // These flags gate the later sections: workloads need a non-host physical system, and
            // virtual machines need a host system.
            bool hostsSelected = false;
            bool physicalSelected = false;

            if (validationContext.IsValidation())
            {
                var index = 0;
                IList<SolveModelContextSystem> allSystems;
                
                // resolve system collection
                if (Systems != null)
                {
                    allSystems = new List<SolveModelContextSystem>();
                    var systems = new List<PredictionEventSystem>();

                    foreach (var system in Systems)
                    {
                        var contextSystem = validationContext.FindSystem(system);
                        if (contextSystem == null)
                        {
                            yield return new ValidationResult($"System '{validationContext.FindSystemName(system.Id) ?? system.Id}' was not found for the event.", new[] { $"{nameof(Systems)}[{index}]" });
                        }
                        else if (contextSystem.IsVirtualSystem())
                        {
                            yield return new ValidationResult($"Virtual system '{validationContext.FindSystemName(system.Id) ?? system.Id}' cannot be selected.  Only physical systems are valid.", new[] { $"{nameof(Systems)}[{index}]" });
                        }
                        else if (contextSystem.IsClusterSystem())
                        {
                            yield return new ValidationResult($"Cluster system '{validationContext.FindSystemName(system.Id) ?? system.Id}' cannot be selected.  Only physical systems are valid.", new[] { $"{nameof(Systems)}[{index}]" });
                        }
                        else
                        {
                            // Check associated virtual machines.
                            if (contextSystem.IsHostSystem())
                                hostsSelected = true;
                            else
                                physicalSelected = true;

                            // The entry is rebuilt from the resolved context system, so Systems
                            // afterwards reflects context data, not the caller's input.
                            systems.Add(new PredictionEventSystem(contextSystem));
                        }
                        // This runs for every entry, including rejected or unresolved ones (null).
                        // That is why the workload lookup below skips null entries.
                        allSystems.Add(contextSystem);
                        index++;
                    }

                    // Only accepted systems remain. The virtual machine host check below therefore
                    // fails for a VM whose host was listed but rejected.
                    Systems = systems;
                }
                else
                {
                    hostsSelected = validationContext.AnySystem(x => x.IsHostSystem());
                    // Only systems of type Physical that are not hosts count as physical here.
                    physicalSelected = validationContext.AnySystem(x => x.Type == SystemType.Physical && !x.IsHostSystem());
                    // this is a bit hacky, but it effectively is saying "all systems"
                    allSystems = validationContext.FindSystems(null);
                }

                if (Workloads != null)
                {
                    // For example, Systems = [a host] sets only hostsSelected, so any Workloads
                    // list is rejected as a whole.
                    if (!physicalSelected)
                    {
                        yield return new ValidationResult("Workloads cannot be selected if no physical systems are selected.", new[] { nameof(Workloads) });
                    }
                    else
                    {
                        // Pools the workloads of every considered system that has a workload set.
                        // A name only has to exist on one of them.
                        var allWorkloads = allSystems.Where(x => x?.WorkloadSet != null).SelectMany(x => x.WorkloadSet.Workloads).ToList();

                        var wIndex = 0;
                        foreach (var workload in Workloads)
                        {
                            // Check workloads
                            if (!allWorkloads.Any(x => string.Equals(x?.Name, workload, StringComparison.OrdinalIgnoreCase)))
                                yield return new ValidationResult($"Workload '{workload}' was not found in the selected systems and workload sets.", new[] { $"{nameof(Workloads)}[{wIndex}]" });

                            // Advanced for every entry, so each error's member name matches the
                            // workload's position in the list.
                            ++wIndex;
                        }
                    }
                }

                // Check VMs.
                if (VirtualMachines != null)
                {
                    if (!hostsSelected)
                    {
                        yield return new ValidationResult("Virtual machines cannot be selected if no host systems are selected.", new[] { nameof(VirtualMachines) });
                    }
                    else
                    {
                        var systems = new List<PredictionEventSystem>();

                        // Reset so that errors are keyed by position in VirtualMachines rather
                        // than continuing from the Systems count.
                        index = 0;
                        foreach (var system in VirtualMachines)
                        {
                            var cxtSys = validationContext.FindSystem(system);
                            if (cxtSys == null)
                            {
                                yield return new ValidationResult($"Virtual system '{validationContext.FindSystemName(system.Id) ?? system.Id}' was not found for the event.", new[] { $"{nameof(VirtualMachines)}[{index}]" });
                            }
                            else
                            {
                                // check related systems
                                if (Systems != null && !Systems.Any(x => cxtSys.Hosts.Any(h => x.Id == h)))
                                    yield return new ValidationResult($"Virtual system '{validationContext.FindSystemName(system.Id) ?? system.Id}' cannot be selected if its host system '{validationContext.GetSystemDisplayNames(cxtSys.Hosts)}' is not selected.", new[] { $"{nameof(VirtualMachines)}[{index}]" });
                                else
                                    systems.Add(new PredictionEventSystem(system));
                            }

                            index++;
                        }

                        // VMs that were not found or whose host was not selected are dropped from
                        // the list.
                        VirtualMachines = systems;
                    }
                }
            }
        }
    }
}
