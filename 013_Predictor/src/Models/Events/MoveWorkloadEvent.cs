using System.ComponentModel.DataAnnotations;
using Core.Attributes;
using Predictor.Extensions;
using Predictor.Services.Solve;
using Shared.Extensions;
using Shared.Models;

namespace Predictor.Models.Events;

/// <summary>
///     A predicition event that describes a workload move
/// </summary>
public class MoveWorkloadEvent : PredictionEvent
{
    /// <summary>
    ///     Gets or sets the destination for the workload(s)
    /// </summary>
    [Required]
    public PredictionEventSystem Destination { get; set; }

    /// <summary>
    ///     Gets or sets the optional destination virtual machine
    ///     for the workloads if the destination is a host system.
    ///     This is not required if the destination was not a host
    ///     system.
    /// </summary>
    public PredictionEventSystem DestinationVm { get; set; }

    /// <summary>
    ///     Gets or sets the collection of workloads to move
    /// </summary>
    [Required]
    [NotEmpty(ErrorMessage = "At least 1 workload is required.", AllowNull = false)]
    [ItemsNotNull]
    public IList<PredictionEventSystemWorkload> Workloads { get; set; } =
        new List<PredictionEventSystemWorkload>();

    /// <summary>
    ///     Gets the event type
    /// </summary>
    [Required]
    public override EventType Type => EventType.MoveWorkload;

    /// <summary>
    /// Because this is an iterator, the null check and every change to the model run only as the
    /// results are enumerated. A caller that stops enumerating early leaves the move partly
    /// applied.
    /// </summary>
    public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (validationContext == null)
            throw new ArgumentNullException(nameof(validationContext));

        // Outside a workload validation this yields nothing and leaves the model untouched.
        if (validationContext.IsValidationType(Models.Validation.ValidationType.Workloads))
        {
            // Check if this is a full validation
            var isFull = validationContext.IsValidation();

            if (Destination == null)
            {
                yield return new ValidationResult("Destination is required.", new[] { nameof(Destination) });
            }
            else
            {
                // Find the destination system
                var destinationSystem = validationContext.FindSystem(Destination);
                // An unknown, virtual or cluster destination ends validation here, so none of the
                // workloads are checked or moved.
                if (destinationSystem == null)
                {
                    yield return new ValidationResult("System '"
                                                      + (validationContext.FindSystemName(Destination.Id)
                                                         ?? Destination.Id)
                                                      + "' was not found for the event.",
                        new[] { nameof(Destination) });
                    yield break;
                }

                if (destinationSystem.IsVirtualSystem())
                {
                    yield return new ValidationResult("Event cannot be applied to virtual system '"
                                                      + (validationContext.FindSystemName(Destination.Id)
                                                         ?? Destination.Id)
                                                      + "'.",
                        new[] { nameof(Destination) });
                    yield break;
                }

                if (destinationSystem.IsClusterSystem())
                {
                    yield return new ValidationResult("Event cannot be applied to cluster system '"
                                                      + (validationContext.FindSystemName(Destination.Id)
                                                         ?? Destination.Id)
                                                      + "'.",
                        new[] { nameof(Destination) });
                    yield break;
                }

                // The profile check runs only on full validation and does not stop processing, so
                // the move is still applied.
                if (isFull && !destinationSystem.HasSystemProfile())
                {
                    yield return new ValidationResult("System '"
                                                      + (validationContext.FindSystemName(Destination.Id)
                                                         ?? Destination.Id)
                                                      + "' requires a full system profile.",
                        new[] { nameof(Destination) });
                }

                // Check if destination is a host system (requires destination VM)
                SolveModelContextSystem destinationVmSystem = null;
                // A host destination needs a virtual machine, and the workloads are added to it
                // below instead of to the host.
                if (destinationSystem.IsHostSystem())
                {
                    if (DestinationVm == null)
                    {
                        yield return new ValidationResult(
                            "Destination virtual machine is required when destination system is host system.",
                            new[] { nameof(DestinationVm) });
                    }
                    else
                    {
                        destinationVmSystem = validationContext.FindSystem(DestinationVm);
                        if (destinationVmSystem == null)
                        {
                            yield return new ValidationResult("System '"
                                                              + (validationContext.FindSystemName(DestinationVm.Id)
                                                                 ?? DestinationVm.Id)
                                                              + "' was not found for the event.",
                                new[] { nameof(DestinationVm) });
                        }
                        else if (!destinationVmSystem.IsVirtualSystem())
                        {
                            yield return new ValidationResult("Destination virtual machine '"
                                                              + (validationContext.FindSystemName(DestinationVm.Id)
                                                                 ?? DestinationVm.Id)
                                                              + "' must be a virtual system.",
                                new[] { nameof(DestinationVm) });
                        }
                        else
                        {
                            // Replaces the submitted reference with the Id and Name of the
                            // resolved model system.
                            DestinationVm = new PredictionEventSystem(destinationVmSystem);
                        }
                    }
                }

                // A null list is skipped here; the NotEmpty attribute reports it instead.
                if (Workloads != null)
                {
                    // The index goes into the member name, so each error points at Workloads[i].
                    for (var i = 0; i < Workloads.Count; i++)
                    {
                        var workload = Workloads[i];

                        // Find the source system
                        var workloadSystem = validationContext.FindSystem(workload.System);
                        // An unknown source skips this entry and leaves its System reference as
                        // submitted.
                        if (workloadSystem == null)
                        {
                            yield return new ValidationResult(
                                $"System '{workload.System.Id}' was not found for workload '{workload.Workload}'.",
                                new[] { $"{nameof(Workloads)}[{i}]" });
                            continue;
                        }

                        // Reported on full validation only; the workload is still moved.
                        if (isFull && !workloadSystem.HasSystemProfile())
                        {
                            yield return new ValidationResult(
                                $"System '{workloadSystem.Name}' for workload '{workload.Workload}' requires a full system profile.",
                                new[] { $"{nameof(Workloads)}[{i}]" });
                        }

                        // Find the workload on the source system
                        var sourceWorkload = workloadSystem.WorkloadSet?.Workloads.FirstOrDefault(w =>
                            w.Name.Equals(workload.Workload, StringComparison.OrdinalIgnoreCase));
                        // Lookup is case-insensitive and takes the first match. Because a found
                        // workload is removed from its source, listing "A" twice for the same
                        // system reports the second entry as not found.
                        if (sourceWorkload == null)
                        {
                            yield return new ValidationResult(
                                $"Workload '{workload.Workload}' was not found for system '{workloadSystem.Name}'.",
                                new[] { $"{nameof(Workloads)}[{i}]" });
                        }
                        else
                        {
                            // Remove the workload from the source system
                            workloadSystem.WorkloadSet?.Workloads.Remove(sourceWorkload);

                            // Add the workload to the destination virtual machine, or to the
                            // destination system when no destination VM is used
                            var targetSystem = destinationVmSystem ?? destinationSystem;

                            // A target without a workload set gets a placeholder set named
                            // "<NONE>" so the Add below has a list to use.
                            if (targetSystem.WorkloadSet == null)
                                targetSystem.WorkloadSet = new WorkloadSet
                                {
                                    Name = "<NONE>", Workloads = new List<Workload>()
                                };

                            // The moved entry keeps a link to the system it came from.
                            targetSystem.WorkloadSet.Workloads.Add(new SolveModelContextWorkload
                            {
                                Name = sourceWorkload.Name,
                                SourceSystem = workloadSystem
                            });
                        }

                        // Update the workload system
                        workload.System = new PredictionEventSystem(workloadSystem);
                    }
                }

                // Update the destination system
                Destination = new PredictionEventSystem(destinationSystem);
            }
        }
    }
}
