/*
 * Validates an event that replaces one named workload on a system with several new workloads whose
 * percentages must total 100. While validating, it also applies the split to the system in the
 * validation context. Each new workload is added, the original is removed, and the event's system
 * reference is rebuilt from the changed system. Checks on the system stop at the first failure,
 * while problems with workload names and percentages are collected together. Because Validate is
 * an iterator, none of this runs until the results are enumerated.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Core.Attributes;
using Predictor.Extensions;
using Predictor.Models.Validation;
using Shared.Extensions;
using Shared.Models;

namespace Predictor.Models.Events
{
    /// <summary>
    /// Split workload event workload.
    /// </summary>
    public class SplitWorkload
    {
        /// <summary>
        /// The workload name.
        /// </summary>
        public string Workload { get; set; }

        /// <summary>
        /// The split percentage.
        /// </summary>
        public decimal Percent { get; set; }
    }

    /// <summary>
    /// Prediction event to split a system workload.
    /// </summary>
    public class SplitWorkloadEvent : PredictionEvent
    {
        /// <inheritdoc cref="IPredictionEvent" />
        [Required]
        public override EventType Type => EventType.SplitWorkload;

        /// <inheritdoc cref="IWorkloadEvent" />
        [Required]
        public PredictionEventSystemWorkload Workload { get; set; }

        /// <summary>
        /// The split workloads.
        /// </summary>
        [Required]
        [NotEmpty(ErrorMessage = "At least 1 workload is required.")]
        [ItemsNotNull]
        public IList<SplitWorkload> Workloads { get; set; } = new List<SplitWorkload>();

        /// <inheritdoc cref="IPredictionEvent" />
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (validationContext == null) throw new System.ArgumentNullException(nameof(validationContext));

            // Under any other validation type, the method yields no results and leaves the system
            // unchanged.
            if (validationContext.IsValidationType(ValidationType.Workloads))
            {
                if (Workload is null)
                {
                    yield return new ValidationResult($"Workload is required.", new[] {nameof(Workload)});
                    yield break;
                }

                var isWorkloadNameEmpty = string.IsNullOrEmpty(Workload.Workload);
                // An empty source name is reported but validation continues, so the system and the
                // split list are still checked and applied.
                if (isWorkloadNameEmpty)
                {
                    yield return new ValidationResult($"Workload is required.", new[] {nameof(Workload)});
                }

                if (Workload.System is null)
                {
                    yield return new ValidationResult($"Workload system is required.", new[] {nameof(Workload.System)});
                    yield break;
                }

                var system = validationContext.FindSystem(Workload.System);
                if (system is null)
                {
                    yield return new ValidationResult($"System '{validationContext.FindSystemName(Workload.System.Id) ?? Workload.System.Id}' was not found for the event.", new[] {nameof(Workload.System)});
                    yield break;
                }

                if (system.IsVirtualSystem())
                {
                    yield return new ValidationResult($"Event cannot be applied to virtual system '{validationContext.FindSystemName(Workload.System.Id) ?? Workload.System.Id}'.", new[] {nameof(Workload.System)});
                    yield break;
                }

                // Virtual, host and cluster systems each stop validation here, before the workload
                // set is modified.
                if (system.IsHostSystem())
                {
                    yield return new ValidationResult($"Event cannot be applied to host system '{validationContext.FindSystemName(Workload.System.Id) ?? Workload.System.Id}'.", new[] {nameof(Workload.System)});
                    yield break;
                }

                if (system.IsClusterSystem())
                {
                    yield return new ValidationResult($"Event cannot be applied to cluster system '{validationContext.FindSystemName(Workload.System.Id) ?? Workload.System.Id}'.", new[] {nameof(Workload.System)});
                    yield break;
                }

                // The name match here is exact and case-sensitive. wl stays null when the system
                // has no workload set or no workload with that name.
                var wl = system.WorkloadSet?.Workloads.FirstOrDefault(x => x.Name == Workload.Workload);

                // If workload name was not empty, it must exist in the system.
                if (isWorkloadNameEmpty == false && wl is null)
                {
                    yield return new ValidationResult($"Workload '{Workload.Workload}' was not found for system '{validationContext.FindSystemName(Workload.System.Id) ?? Workload.System.Id}'.", new[] {nameof(Workload)});
                }

                if (Workloads is null || Workloads.Any() == false)
                {
                    yield return new ValidationResult($"Workloads is required.", new[] {nameof(Workloads)});
                }
                else
                {
                    decimal total = 0.0M;

                    int splitWorkloadIndex = 0;
                    foreach (var splitWorkload in Workloads)
                    {
                        // A split entry without a name is reported by its index and is not added.
                        // Its percent still counts toward the total.
                        if (string.IsNullOrEmpty(splitWorkload.Workload))
                        {
                            yield return new ValidationResult($"Workload name is required.", new[] {$"{nameof(Workloads)}[{splitWorkloadIndex}]"});
                        }
                        else
                        {
                            //  Add the split workloads to the system.
                            system.WorkloadSet?.Workloads.Add(
                                new Workload
                            {
                                    Name = splitWorkload.Workload
                                }
                            );
                        }

                        // Percentages from all entries add up, including entries that were
                        // rejected for a missing name.
                        total += splitWorkload.Percent;
                        splitWorkloadIndex++;
                    }

                    // Check that the total is 100%
                    if (System.Math.Round(total, 3) is not 100)
                    {
                        yield return new ValidationResult($"Workload percentages must equal 100%.", new[] {nameof(Workloads)});
                    }
                }

                // Remove the specified workload.
                if (wl is not null) system.WorkloadSet?.Workloads.Remove(wl);

                // Replace system with the updated system.
                Workload.System = new PredictionEventSystem(system);
            }
        }
    }
}
