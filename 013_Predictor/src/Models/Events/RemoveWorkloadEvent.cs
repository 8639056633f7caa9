/*
 * Validates an event that removes named workloads from one system and, as it validates, removes
 * those workloads from the system held in the validation context. Checks run only for workload
 * validation and stop at the first problem with the system itself. Missing workloads are each
 * reported against their index. Because Validate is an iterator, none of these checks or removals
 * happen until the results are enumerated.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Core.Attributes;
using Predictor.Extensions;
using Predictor.Models.Validation;
using Shared.Extensions;

namespace Predictor.Models.Events
{
    /// <summary>
    /// Prediction event to remove a system from the system workload set.
    /// </summary>
    public class RemoveWorkloadEvent : PredictionEvent, ISystemEvent, IWorkloadEvent
    {
        /// <inheritdoc cref="IPredictionEvent" />
        [Required]
        public override EventType Type => EventType.RemoveWorkload;

        /// <inheritdoc cref="IWorkloadEvent" />
        [Required]
        public PredictionEventSystem System { get; set; }

        /// <inheritdoc cref="IWorkloadEvent" />
        [Required]
        [NotEmpty(ErrorMessage = "At least 1 workload is required.")]
        [ItemsNotNull]
        public IList<string> Workloads { get; set; } = new List<string>();

        /// <inheritdoc cref="IWorkloadEvent" />
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (validationContext == null) throw new global::System.ArgumentNullException(nameof(validationContext));

            // Under any other validation type, the method yields no results and changes nothing.
            if (validationContext.IsValidationType(ValidationType.Workloads))
            {
                if (System is null)
                {
                    yield return new ValidationResult($"System is required.", new[] { nameof(System) });
                    yield break;
                }

                var system = validationContext.FindSystem(System);
                if (system is null)
                {
                    yield return new ValidationResult($"System '{validationContext.FindSystemName(System.Id) ?? System.Id}' was not found for the event.", new[] { nameof(System) });
                    yield break;
                }

                // Virtual and cluster systems are rejected before any workload is touched, so no
                // removal happens for them.
                if (system.IsVirtualSystem())
                {
                    yield return new ValidationResult($"Event cannot be applied to virtual system '{validationContext.FindSystemName(System.Id) ?? System.Id}'.", new[] { nameof(System) });
                    yield break;
                }

                if (system.IsClusterSystem())
                {
                    yield return new ValidationResult($"Event cannot be applied to cluster system '{validationContext.FindSystemName(System.Id) ?? System.Id}'.", new[] { nameof(System) });
                    yield break;
                }

                // Replaces the event's system reference with one built from the resolved system.
                System = new PredictionEventSystem(system);

                if (Workloads is not null)
                {
                    // A system without a workload set gives an empty list here, so every requested
                    // name is reported as not found.
                    IList<Shared.Models.Workload> workloads = validationContext.FindSystem(System)?.WorkloadSet?.Workloads ?? new List<Shared.Models.Workload>();

                    var index = 0;
                    foreach (var workload in Workloads)
                    {
                        // Names match case-insensitively, so "web" finds a workload named "Web".
                        var wl = workloads.FirstOrDefault(w => w.Name.Equals(workload, global::System.StringComparison.OrdinalIgnoreCase));
                        if (wl is null)
                        {
                            // The member name carries the position in Workloads. For example, with
                            // ["a", "missing", "b"], only "Workloads[1]" is reported, and "a" and
                            // "b" are still removed.
                            yield return new ValidationResult($"Workload '{workload}' was not found for system '{validationContext.FindSystemName(System.Id) ?? System.Id}'.", new[] { $"{nameof(Workloads)}[{index}]" });
                        }
                        else
                        {
                            system.WorkloadSet?.Workloads.Remove(wl);
                        }

                        // The index advances for found and missing names alike, so it always
                        // matches the position in Workloads.
                        index++;
                    }
                }
            }
        }
    }
}
