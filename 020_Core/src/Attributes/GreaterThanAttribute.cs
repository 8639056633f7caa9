/*
 * Validates that a property's value is strictly greater than another property of the same object,
 * found by reflection from the name given to the constructor. A null value and a missing other
 * property are handled before comparing, and a type mismatch during comparison becomes a failure
 * result instead of an exception.
 */
using System.ComponentModel.DataAnnotations;

namespace Core.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class GreaterThanAttribute : CompareAttribute
{

    public GreaterThanAttribute(string otherProperty) : base(otherProperty)
    {
        ErrorMessage = "'{0}' is not greater than '{1}'.";
    }

    protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
    {

        var otherProperty = validationContext.ObjectType.GetProperty(OtherProperty);

        if (otherProperty == null)
        {
            return new ValidationResult($"Could not find a property named '{OtherProperty}'.");
        }

        // A null value counts as valid; returning null is the success result.
        if (value == null)
        {
            return null!;
        }

        if (value is not IComparable comparableValue)
        {
            return new ValidationResult($"Property '{validationContext.DisplayName}' type '{value.GetType().Name}' is not comparable.");
        }

        if (otherProperty.GetValue(validationContext.ObjectInstance) is not IComparable compareToValue)
        {
            return new ValidationResult($"Property '{OtherProperty}' type '{otherProperty.PropertyType.Name}' is not comparable.");
        }

        try
        {
            var compare = comparableValue.CompareTo(compareToValue);
            // CompareTo gives 0 for equal values, so 5 against 5 fails here; only a positive
            // result passes.
            if (compare < 1)
            {
                return new ValidationResult(FormatErrorMessage(validationContext.DisplayName));
            }
        }
        catch (ArgumentException cex)
        {
            return new ValidationResult($"Property '{OtherProperty}' is not of same type: {cex.Message}");
        }

        return null!;
    }
}
