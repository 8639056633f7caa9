/*
 * Models moving one or more virtual machines to a new host, which appears in JSON as "NewHost".
 * Validate acts only for the Systems, Vms and Workloads validation types. It checks that the
 * destination exists and is neither virtual nor a cluster, then rewires each listed VM through the
 * systems returned by the context. The VM is detached from the host named on its entry, its
 * workload is taken off that host, and a workload named after the VM is added to the destination.
 * Full-profile checks apply only in validation mode. Systems and Destination end up rebuilt from
 * the context systems.
 */
using Core.Attributes;
using Newtonsoft.Json;
using Predictor.Extensions;
using Predictor.Models.Validation;
using Shared.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Predictor.Models.Events
{
    public class MoveVirtualMachineEvent : PredictionEvent
    {
        /// <summary>
        /// At least one system must be listed, and every entry must be a virtual machine to pass
        /// validation.
        /// </summary>
        [Required]
        [NotEmpty]
        [Core.Attributes.MinLength(1)]
        public IList<PredictionEventSystem> Systems { get; set; }

        [Required]
        [JsonProperty("NewHost")]
        public PredictionEventSystem Destination { get; set; }

        public override EventType Type => EventType.MoveVm;

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (validationContext == null)
                throw new ArgumentNullException(nameof(validationContext));

            var isValidation = validationContext.IsValidation();
            if (validationContext.IsValidationType(ValidationType.Systems) || validationContext.IsValidationType(ValidationType.Vms) || validationContext.IsValidationType(ValidationType.Workloads))
            {
                // check destination
                var destination = validationContext.FindSystem(Destination);
                if (destination == null)
                    yield return new ValidationResult($"System '{validationContext.FindSystemName(Destination.Id) ?? Destination.Id}' was not found for the event.", new[] { nameof(Destination) });
                else if (destination.IsVirtualSystem())
                    yield return new ValidationResult($"Destination system '{validationContext.FindSystemName(Destination.Id) ?? Destination.Id}' cannot be a virtual system.", new[] { nameof(Destination) });
                else if (destination.IsClusterSystem())
                    yield return new ValidationResult($"Destination system '{validationContext.FindSystemName(Destination.Id) ?? Destination.Id}' cannot be a cluster system.", new[] { nameof(Destination) });
                else
                {
                    // Outside validation mode a destination without a full profile is still
                    // accepted and rewired.
                    if (isValidation && !destination.HasSystemProfile())
                        yield return new ValidationResult($"Destination system '{destination.Name}' requires a full system profile.", new[] { nameof(Destination) });

                    // check listed systems
                    if (Systems != null)
                    {
                        var index = 0;
                        var systems = new List<PredictionEventSystem>();

                        foreach (var system in Systems)
                        {
                            // find the system and ensure it's a virtual system
                            var vm = validationContext.FindSystem(system);
                            if (vm == null)
                                yield return new ValidationResult($"System '{validationContext.FindSystemName(system.Id) ?? system.Id}' was not found for the event.", new[] { $"{nameof(Systems)}[{index}]" });
                            else if (!vm.IsVirtualSystem())
                                yield return new ValidationResult($"System '{validationContext.FindSystemName(system.Id) ?? system.Id}' must be a virtual system to move.", new[] { $"{nameof(Systems)}[{index}]" });
                            else
                            {
                                Services.Solve.SolveModelContextSystem sourceSystem = null;

                                // remove host from vm
                                if (vm.Hosts != null && vm.Hosts.Any(x => x == system.Host))
                                {
                                    sourceSystem = validationContext.FindSystem(system.Host);
                                    // When not in validation mode, both checks are skipped. A
                                    // missing source host then leaves sourceSystem null, which the
                                    // null-conditional lookup below tolerates.
                                    if (isValidation && sourceSystem == null)
                                        yield return new ValidationResult($"Host system for '{vm.Name}' was not found and requires a full system profile.", new[] { $"{nameof(Systems)}[{index}]" });
                                    else if (isValidation && !sourceSystem.HasSystemProfile())
                                        yield return new ValidationResult($"Host system '{sourceSystem.Name}' for '{vm.Name}' requires a full system profile.", new[] { $"{nameof(Systems)}[{index}]" });

                                    // remove vm from workload
                                    var vmWorkload = sourceSystem?.WorkloadSet?.Workloads?.FirstOrDefault(x => x.Name == vm.Name);
                                    if (vmWorkload != null)
                                        sourceSystem.WorkloadSet.Workloads.Remove(vmWorkload);

                                    vm.Hosts.Remove(system.Host);
                                }
                                else
                                {
                                    // The error is reported, but processing continues, so the VM
                                    // is still attached to the destination with a null source
                                    // system.
                                    yield return new ValidationResult($"Host system for '{vm.Name}' was not found and requires a full system profile.", new[] { $"{nameof(Systems)}[{index}]" });
                                }

                                // add host to vm hosts
                                if (destination.IsHostSystem())
                                {
                                    // Destination is a host: it is added as another host of the
                                    // VM, creating the list if the VM had none.
                                    if (vm.Hosts == null)
                                        vm.Hosts = new List<string>() { destination.Id };
                                    else
                                        vm.Hosts.Add(destination.Id);
                                }
                                else
                                {
                                    // Destination is not a host: a VM left with no hosts is
                                    // removed from the context. For example, a VM hosted only on
                                    // H1 and moved to a plain physical system loses H1, has an
                                    // empty Hosts list, and is removed.
                                    if (vm.Hosts == null || !vm.Hosts.Any())
                                        validationContext.RemoveSystem(vm);
                                }

                                // add vm to destination workload set
                                if (destination.WorkloadSet == null)
                                    destination.WorkloadSet = new Shared.Models.WorkloadSet { Name = "<NONE>", Workloads = new List<Shared.Models.Workload>() };

                                // The new workload records where the VM came from, which is null
                                // when the host was not matched.
                                destination.WorkloadSet.Workloads.Add(new Services.Solve.SolveModelContextWorkload { Name = vm.Name, SourceSystem = sourceSystem });
                                vm.SourceSystem = sourceSystem;
                                
                                systems.Add(new PredictionEventSystem(vm));
                                sourceSystem = null;
                            }

                            index++;
                        }

                        // Only the VMs that were found and virtual are kept, each rebuilt from its
                        // context system.
                        Systems = systems;
                    }
                    // listed systems may not always be needed (i.e. re-assign work to apps and backup)
                    Destination = new PredictionEventSystem(destination);
                }
            }
        }
    }
}
