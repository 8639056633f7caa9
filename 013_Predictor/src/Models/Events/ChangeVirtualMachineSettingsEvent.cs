/*
 * Validates a change to virtual machine settings. The target must exist in the context, must not
 * be a cluster system, and must be a virtual system. Only System is checked and replaced here. The
 * CPU count range is enforced by its attribute, while reservation, limit and shares are not
 * checked in this code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Predictor.Extensions;
using Predictor.Services.Solve;
using Shared.Extensions;

namespace Predictor.Models.Events
{
    public class ChangeVirtualMachineSettingsEvent : PredictionEvent
    {
        [Required]
        public PredictionEventSystem System { get; set; }

        /// <summary>
        /// Read from JSON as "VCpuCount". It starts at 1, so an omitted value still lies within the
        /// allowed range of 1 to 128.
        /// </summary>
        [JsonProperty("VCpuCount")]
        [Range(1, 128)]
        public int CpuCount { get; set; } = 1;

        public int CpuReservation { get; set; }

        public int CpuLimit { get; set; }

        public int CpuShares { get; set; }

        public override EventType Type => EventType.ChangeVmSettings;

        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (validationContext == null) throw new ArgumentNullException(nameof(validationContext));

            // Runs only when the context's IsValidation check passes; otherwise nothing is
            // yielded.
            if (validationContext.IsValidation())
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
                        // A non-virtual system is reported, but System is still replaced below,
                        // because this check has no else branch.
                        if (!system.IsVirtualSystem())
                        {
                            var systemName = validationContext.FindSystemName(System.Id) ?? System.Id;
                            yield return new ValidationResult($"System '{systemName}' must be a virtual machine.", new[] { nameof(System) });
                        }

                        System = new PredictionEventSystem(system);
                    }
                }
            }
        }
    }
}
