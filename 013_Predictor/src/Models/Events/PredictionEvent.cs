using System.ComponentModel.DataAnnotations;

namespace Predictor.Models.Events;

/// <summary>
///     An abstract class that represents a prediction event
/// </summary>
public abstract class PredictionEvent : IPredictionEvent, IValidatableObject
{
    /// <summary>
    /// Starts at 1 so an event with no order set already satisfies the range rule.
    /// </summary>
    private int _order = 1;

    /// <summary>
    ///     Gets the event type
    /// </summary>
    [Required]
    public abstract EventType Type { get; }

    /// <summary>
    ///     Gets or sets the order the event will be applied
    /// </summary>
    [Required]
    [Range(1, int.MaxValue)]
    public int Order
    {
        get => _order;
        set
        {
            // Zero and negative values throw on assignment, including during deserialization,
            // instead of being left for the Range attribute.
            if (value < 1)
                throw new ArgumentOutOfRangeException(nameof(value), "Value must be greater than 0.");

            _order = value;
        }
    }

    /// <summary>
    ///     Validates the event against the validation context.
    /// </summary>
    /// <param name="validationContext">The validation context.</param>
    /// <returns>The validation errors, if any.</returns>
    public abstract IEnumerable<ValidationResult> Validate(ValidationContext validationContext);
}
