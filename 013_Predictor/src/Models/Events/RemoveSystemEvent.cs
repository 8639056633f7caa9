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
    /// Prediction event to remove a system from the system profile set.
    /// </summary>
    public class RemoveSystemEvent : PredictionEvent, ISystemsEvent
    {
        /// <inheritdoc cref="IPredictionEvent" />
        [Required]
        public override EventType Type => EventType.RemoveSystem;

        /// <inheritdoc cref="IPredictionEvent" />
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Don't run the system validations if we're not validating systems.
            if (!validationContext.IsValidationType(ValidationType.Systems)) yield break;

            // Systems are checked in list order, and the first failed check ends validation of the
            // whole event. At most one error is reported, and later systems are not checked.
            foreach (var system in Systems)
            {
                // Capture the system definition.
                var thisSystem = validationContext.FindSystem(system);
                if (thisSystem == null)
                {
                    yield return new ValidationResult($"System '{validationContext.FindSystemName(system.Id) ?? system.Id}' was not found for the event.", new[] { nameof(Systems) });
                    // Stop here because every later check reads thisSystem's Name or Id.
                    yield break;
                }

                // Check if the system is in one or more clusters.
                var clusters = validationContext.FindSystems(x => x.IsClusterSystem() && (x.Hosts?.Contains(system.Id) ?? false)).ToList();
                // Only cluster systems that list this system among their hosts block removal here.
                // The next check covers any system in the solve model whose Hosts contain it.
                if (clusters.Any())
                {
                    yield return new ValidationResult($"System '{thisSystem.Name}' cannot be removed because it belongs to a cluster system.", new[] {nameof(Systems)});
                    yield break;
                }

                // Check if the system is using a Must Colocate rule.
                var solveCache = validationContext.GetSolveModelContext();
                // This reads the solve model context rather than the validation context's systems,
                // so it can catch host references that the cluster check above skips.
                var mustCoWorkloads = solveCache.Systems.Values.Where(x => x.Hosts != null && x.Hosts.Contains(system.Id)).ToList();
                if (mustCoWorkloads.Any())
                {
                    yield return new ValidationResult($"System '{thisSystem.Name}' cannot be removed because it belongs to a Must Colocate system.", new[] { nameof(Systems) });
                    yield break;
                }

                // Check if the system belongs to another system's hosted workload set.
                var hostedWorkloadSets = validationContext.FindSystems(x => x.HostedWorkloadSets != null && x.HostedWorkloadSets.Any(y => y.Systems.Any(z => z.Id == system.Id))).ToList();
                if (hostedWorkloadSets.Any())
                {
                    yield return new ValidationResult($"System '{thisSystem.Name}' cannot be removed because it belongs to a hosted workload set.", new[] {nameof(Systems)});
                    yield break;
                }

                // Check if the system belongs to another system's child systems.
                var childSystems = validationContext.FindSystems(x => x.ChildSystems != null && x.ChildSystems.Any(y => y.Id == system.Id)).ToList();
                if (childSystems.Any())
                {
                    yield return new ValidationResult($"System '{thisSystem.Name}' cannot be removed because it belongs to a parent system.", new[] {nameof(Systems)});
                    yield break;
                }

                // Check if the system belongs to another system's coupled systems.
                var couples = validationContext.FindSystems(x => x.CoupledSystems != null && x.CoupledSystems.Any(y => y.Id == system.Id)).ToList();
                if (couples.Any())
                {
                    yield return new ValidationResult($"System '{thisSystem.Name}' cannot be removed because it is coupled with another system.", new[] {nameof(Systems)});
                    yield break;
                }

                // Check if any backup events are pending for the system.
                var backups = validationContext.FindSystems(x => x.Backups != null && x.Backups.Any(y => y.Backups != null && y.Backups.Any(z => z.System == thisSystem.Id))).ToList();
                if (backups.Any())
                {
                    // Only the first blocking system is named. The name falls back to an empty
                    // string when that system has no name.
                    yield return new ValidationResult($"System '{thisSystem.Name}' cannot be removed until backup event '{backups.FirstOrDefault()?.Name ?? ""}' is removed.", new[] { nameof(Systems) });
                    yield break;
                }

                // Check if there is a workload set available.
                var workloadSet = validationContext.FindSystems(x => x.WorkloadSet != null && x.WorkloadSet.Workloads != null && x.WorkloadSet.Workloads.Any(y => y.Name == thisSystem.Name)).ToList();
                // Matched by workload name against the found system definition's name, not by Id, using
                // case-sensitive equality.
                if (workloadSet.Any())
                {
                    yield return new ValidationResult($"System '{thisSystem.Name}' cannot be removed because it is in file of another system.", new[] { nameof(Systems) });
                    yield break;
                }
            }
        }

        /// <inheritdoc cref="ISystemEvent" />
        [Required]
        [NotEmpty(ErrorMessage = "At least 1 system is required.")]
        [ItemsNotNull]
        public IList<PredictionEventSystem> Systems { get; set; } = new List<PredictionEventSystem>();
    }
}
