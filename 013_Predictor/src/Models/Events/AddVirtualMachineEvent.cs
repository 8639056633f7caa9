/*
 * Validates a request to add virtual machines to a host system that the validation context can
 * already find. Checks run only for the Systems, Vms or Workloads validation types; otherwise
 * nothing is checked or registered. Each VM is registered as a new guest system on the resolved
 * host, and a workload named after the VM is appended to the host's workload set. Because Validate
 * is an iterator, these changes happen only as its results are enumerated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Predictor.Extensions;
using Predictor.Models.Validation;
using Predictor.Services.Solve;
using Shared.Extensions;

namespace Predictor.Models.Events
{
    public class AddVirtualMachineEvent : PredictionEvent, ISystemEvent
    {
        [Required]
        [JsonProperty("Host")]
        public PredictionEventSystem System { get; set; }

        [Range(1, 128)]
        public int CpuCount { get; set; } = 1; // force default that human's don't have to specify unless asking for non default.
        
        /// <summary>
        /// This is serialized as Vms and must hold between 1 and 1000 entries.
        /// </summary>
        [Required]
        [MinLength(1)]
        [MaxLength(1000)]
        [JsonProperty("Vms")]
        public IList<PredictionEventSystem> VirtualMachines { get; set; }

        public int CpuReservation { get; set; }

        public int CpuLimit { get; set; }

        public int CpuShares { get; set; }

        public ActivityLevel Activity { get; set; }

        public override EventType Type => EventType.AddVm;

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (validationContext is null)
            {
                throw new ArgumentNullException(nameof(validationContext));
            }

            if (validationContext.IsValidationType(ValidationType.Systems) ||
                validationContext.IsValidationType(ValidationType.Vms) ||
                validationContext.IsValidationType(ValidationType.Workloads))
            {
                if (System == null)
                {
                    yield return new ValidationResult("System is required.", new[] { nameof(System) });
                }
                else
                {
                    var system = validationContext.FindSystem(System);
                    if (system == null)
                    {
                        // The message uses the system's name when the context can supply one and
                        // falls back to its Id.
                        yield return new ValidationResult(
                            $"System '{(validationContext.FindSystemName(System.Id) ?? System.Id)}' was not found for the event.",
                            new[] { nameof(System) });
                    }
                    else
                    {
                        // Systems of type All, or with no platform, skip the host check; all
                        // others must pass IsHostSystem. A failed host check is reported, but the
                        // VMs are still processed afterwards.
                        if (system.Type != Shared.Models.SystemType.All && system.Platform != null && !system.IsHostSystem())
                        {
                            yield return new ValidationResult(
                                $"System '{(validationContext.FindSystemName(System.Id) ?? System.Id)}' must be a vmware host.",
                                new[] { nameof(System) });
                        }

                        // The request's reference is replaced with one built from the resolved
                        // system.
                        System = new PredictionEventSystem(system);

                        if (VirtualMachines != null)
                        {
                            foreach (var vm in VirtualMachines)
                            {
                                // Each VM becomes a new system on the fixed guest platform string,
                                // with the resolved host's Id as its only host.
                                validationContext.AddSystem(new SolveModelContextSystem(vm)
                                {
                                    Platform = "vmware_guest",
                                    Type = Shared.Models.SystemType.Vm,
                                    IsNewSystem = true,
                                    Hosts = new List<string> { system.Id }
                                });

                                // A host without a workload set gets an empty one named <NONE> on
                                // its first VM. For example, two VMs named a and b leave the host
                                // with workloads a and b.
                                if (system.WorkloadSet == null)
                                {
                                    system.WorkloadSet = new Shared.Models.WorkloadSet
                                    {
                                        Name = "<NONE>",
                                        Workloads = new List<Shared.Models.Workload>()
                                    };
                                }

                                system.WorkloadSet?.Workloads.Add(new Shared.Models.Workload
                                {
                                    Name = vm.Name
                                });
                            }
                        }
                    }
                }
            }
        }
    }
}
