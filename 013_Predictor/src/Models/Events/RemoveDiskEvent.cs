/*
 * Describes removing named logical disks from one system, and removes them from the validation
 * context's system model while it validates. Validate resolves System through the context and
 * reports a missing, virtual or cluster system; cloud systems are not rejected here. Otherwise
 * System becomes a copy holding the resolved Id and Name. Each listed disk is then looked up by
 * key in the resolved system's Disks and removed, or reported as not found with its index.
 */
using System.ComponentModel.DataAnnotations;
using Predictor.Extensions;
using Shared.Extensions;

namespace Predictor.Models.Events
{
    /// <summary>
    ///  A predicition event that describes logical disk removal
    /// </summary>
    public class RemoveDiskEvent : PredictionEvent, IChangeHardwareEvent, ISystemEvent
    {
        /// <summary>
        ///     Gets the event type
        /// </summary>
        [Required]
        public override EventType Type => EventType.RemoveDisk;

        /// <summary>
        ///     Gets or sets the system
        /// </summary>
        [Required]
        public PredictionEventSystem System { get; set; }

        /// <summary>
        ///     Gets or sets the collection of disks to remove
        /// </summary>
        [Required]
        [Core.Attributes.NotEmpty(ErrorMessage = "At least 1 disk is required.", AllowNull = false)]
        [Core.Attributes.ItemsNotNull]
        public IList<string> Disks { get; set; } = new List<string>();

        /// <summary>
        /// Validate is an iterator, so the null check and every removal wait until the results are
        /// enumerated. A second enumeration finds the disks already gone and reports them as not
        /// found.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (validationContext == null)
                throw new ArgumentNullException(nameof(validationContext));

            // Only a context that asks for disk validation runs any of the checks or removals
            // below.
            if (validationContext.IsValidationType(Models.Validation.ValidationType.Disks))
            {
                if (System == null)
                {
                    yield return new ValidationResult("System is required.", new[] { nameof(System) });
                }
                else
                {
                    // Find the system
                    var system = validationContext.FindSystem(System);
                    // The checks are exclusive: missing first, then virtual, then cluster. At most
                    // one error is reported for the system, and System is replaced only when all
                    // three checks pass.
                    if (system == null)
                        yield return new ValidationResult("System '"
                                                          + (validationContext.FindSystemName(System.Id)
                                                             ?? System.Id)
                                                          + "' was not found for the event.",
                            new[] { nameof(System) });
                    else if (system.IsVirtualSystem())
                        yield return new ValidationResult("Event cannot be applied to virtual system '"
                                                          + (validationContext.FindSystemName(System.Id)
                                                             ?? System.Id)
                                                          + "'.",
                            new[] { nameof(System) });
                    else if (system.IsClusterSystem())
                        yield return new ValidationResult("Event cannot be applied to cluster system '"
                                                          + (validationContext.FindSystemName(System.Id)
                                                             ?? System.Id)
                                                          + "'.",
                            new[] { nameof(System) });
                    else
                        System = new PredictionEventSystem(system);

                    // The loop depends only on the lookup having found a system, not on the kind
                    // checks above.
                    if (Disks != null && system != null)
                        for (var i = 0; i < Disks.Count; i++)
                        {
                            // A null Disks collection on the system makes every listed entry not
                            // found. A disk listed twice is removed on its first entry and
                            // reported missing on its second.
                            var disk = Disks[i];

                            // Find the disk to see if it exist
                            if (system.Disks == null
                                || !system.Disks.TryGetValue(disk,
                                    out var systemDisk))
                            {
                                // The error points at the entry by index, for example Disks[0].
                                yield return new ValidationResult("Disk '" + disk
                                                                  + "' was not found.",
                                    new[] { $"{nameof(Disks)}[{i}]" });
                            }
                            else
                            {
                                // Removal changes the resolved system's Disks, not anything on
                                // this event.
                                system.Disks.Remove(disk);
                            }
                        }
                }
            }

            // No other validations at this time.
        }
    }
}
