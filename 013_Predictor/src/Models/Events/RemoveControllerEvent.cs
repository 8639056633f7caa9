/*
 * Describes removing named controllers from one system, and removes them from the validation
 * context's system model while it validates. Validate resolves System through the context and
 * reports a missing, virtual, cloud or cluster system. Otherwise it replaces System with a copy
 * holding the resolved Id and Name. Each listed controller is then looked up by key in the
 * resolved system's Controllers and removed, or reported as not found together with its index.
 */
using System.ComponentModel.DataAnnotations;
using Predictor.Extensions;
using Shared.Extensions;

namespace Predictor.Models.Events
{
    /// <summary>
    ///  A predicition event that describes controller removal
    /// </summary>
    public class RemoveControllerEvent : PredictionEvent, IChangeHardwareEvent, ISystemEvent
    {
        /// <summary>
        ///     Gets the event type
        /// </summary>
        [Required]
        public override EventType Type => EventType.RemoveController;

        /// <summary>
        ///     Gets or sets the system
        /// </summary>
        [Required]
        public PredictionEventSystem System { get; set; }

        /// <summary>
        ///     Gets or sets the collection of controllers to remove
        /// </summary>
        [Required]
        [Core.Attributes.NotEmpty(ErrorMessage = "At least 1 controller is required.", AllowNull = false)]
        [Core.Attributes.ItemsNotNull]
        public IList<string> Controllers { get; set; } = new List<string>();

        /// <summary>
        /// Validate is an iterator, so the null check and every removal run only when the results
        /// are enumerated. Enumerating again reports the controllers that were already removed as
        /// not found.
        /// </summary>
        public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (validationContext == null)
                throw new ArgumentNullException(nameof(validationContext));

            // Does nothing unless the context asks for controller validation.
            if (validationContext.IsValidationType(Models.Validation.ValidationType.Controllers))
            {
                if (System == null)
                {
                    yield return new ValidationResult("System is required.", new[] { nameof(System) });
                }
                else
                {
                    // Find the system
                    var system = validationContext.FindSystem(System);
                    // The checks are exclusive and ordered: missing, then virtual, cloud and
                    // cluster. One system yields at most one of these errors, and System is
                    // replaced only when none of them applies.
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
                    else if (system.IsCloudSystem())
                        yield return new ValidationResult("Event cannot be applied to cloud system '"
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

                    // The loop needs only a found system: system is non-null after a virtual,
                    // cloud or cluster error too, so the loop also runs in those cases.
                    if (Controllers != null && system != null)
                        for (var i = 0; i < Controllers.Count; i++)
                        {
                            // Lookup is by key in the system's Controllers. If that collection is
                            // null, every listed entry is reported missing. A name listed twice is
                            // removed once and then reported missing.
                            var controller = Controllers[i];

                            // Find the controller to see if it exist
                            if (system.Controllers == null
                                || !system.Controllers.TryGetValue(controller,
                                    out var systemController))
                            {
                                // The member name carries the entry's index, for example
                                // Controllers[1].
                                yield return new ValidationResult("Controller '" + controller
                                                                                 + "' was not found.",
                                    new[] { $"{nameof(Controllers)}[{i}]" });
                            }
                            else
                            {
                                // Removal changes the resolved system's Controllers, not anything
                                // held on this event.
                                system.Controllers.Remove(controller);
                            }
                        }
                }
            }

            // No other validations at this time.
        }
    }
}
