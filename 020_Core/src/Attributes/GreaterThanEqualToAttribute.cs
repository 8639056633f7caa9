/*
 * Validates that a property's value is greater than or equal to another property of the same
 * object, read by reflection through the name passed to the constructor. Null values pass, and
 * non-comparable values or a missing other property produce a failure message instead of an
 * exception.
 */
using System.ComponentModel.DataAnnotations;

namespace Core.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class GreaterThanEqualToAttribute : CompareAttribute
{
    public GreaterThanEqualToAttribute(string otherProperty): base(otherProperty) {
        ErrorMessage = "'{0}' is not greater than or equal to '{1}'.";
    }

    protected override ValidationResult IsValid(object? value, ValidationContext validationContext)
    {

        var otherProperty = validationContext.ObjectType.GetProperty(OtherProperty);

        if (otherProperty == null)
        {
            return new ValidationResult($"Could not find a property named '{OtherProperty}'.");
        }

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
            // Only a negative CompareTo result fails, so 5 against 5 passes and 4 against 5 fails.
            if (compare < 0)
            {
                return new ValidationResult(FormatErrorMessage(validationContext.DisplayName));
            }
        }
        catch (ArgumentException cex)
        {
            // Primitive CompareTo throws ArgumentException when the other value has a different
            // type, such as int against long.
            return new ValidationResult($"Property '{OtherProperty}' is not of same type: {cex.Message}");
        }

        return null!;
    }
}
