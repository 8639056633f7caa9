/*
 * Fails whenever the validated property has been given a value, read again by reflection from the
 * member name. When CanBeNull reports the type as nullable, any non-null value fails; otherwise a
 * value that differs from GetDefault fails.
 */
using System.ComponentModel.DataAnnotations;
using Extensions;

namespace Core.Attributes;

public class NotSupportedAttribute() : ValidationAttribute("Property {0} is not supported.")
{

    public override bool RequiresValidationContext => true;

    protected override ValidationResult? IsValid(object? value, ValidationContext context)
    {
        var property = context.ObjectType.GetProperty(context.MemberName!);
        var propertyValue = property?.GetValue(context.ObjectInstance);

        if (property != null && property.PropertyType.CanBeNull()) { 
            
            // nullable has HasValue == true
            if (propertyValue != null) {
                return new ValidationResult(FormatErrorMessage(context.DisplayName), context.MemberName == null ? null : [context.MemberName]);
            }

        } else if (propertyValue != null && !propertyValue.Equals(property!.PropertyType.GetDefault())) { 
            // For example an int property holding 0 passes while 5 fails; a member name with no
            // matching property reads as null and passes.
            return new ValidationResult(FormatErrorMessage(context.DisplayName), context.MemberName == null ? null : [context.MemberName]);
        }

        return ValidationResult.Success;
    }

}
