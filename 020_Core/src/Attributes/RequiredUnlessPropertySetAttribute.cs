/*
 * Requires the property unless a named other property on the same object holds a value. Only both
 * being null fails; an other name that matches no property reads as null, and this override does
 * not apply the base check against empty strings.
 */
using System.ComponentModel.DataAnnotations;

namespace Core.Attributes;

public class RequiredUnlessPropertySetAttribute : RequiredAttribute {

    /// <summary>
    /// A null or empty other name throws at construction.
    /// </summary>
    public RequiredUnlessPropertySetAttribute(string otherPropertyName)
    {
        if (string.IsNullOrEmpty(otherPropertyName))
        {
            throw new ArgumentNullException(nameof(otherPropertyName));
        }

        OtherProperty = otherPropertyName;
        ErrorMessage = $"Property is required unless '{otherPropertyName}' is specified.";
    }

    public string OtherProperty { get; }

    public override bool RequiresValidationContext => true;

    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
    {
        if (value == null && validationContext.ObjectType.GetProperty(OtherProperty)?.GetValue(validationContext.ObjectInstance) == null)
        {
            // validation failed
            return new ValidationResult(FormatErrorMessage(validationContext.DisplayName), [validationContext.MemberName!]);
        }

        // validation succeeded
        return ValidationResult.Success;
    }

}
