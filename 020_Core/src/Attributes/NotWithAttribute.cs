/*
 * Fails when the validated property is set while any of the listed other properties is also set,
 * and names those other properties in the message. Set means non-null for types CanBeNull accepts
 * and unequal to GetDefault otherwise, each value read by reflection.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using Extensions;

namespace Core.Attributes;

public class NotWithAttribute : ValidationAttribute
{

    public IList<string> Properties { get; }

    /// <summary>
    /// At least one other property name is required; a null or empty array throws.
    /// </summary>
    public NotWithAttribute(params string[] properties) : base("Property {0} cannot be combined with properties [{1}].")
    { 
        if (properties == null || !properties.Any()) { 
            throw new ArgumentNullException(nameof(properties));
        }

        Properties = properties.ToList();
    }

    public override bool RequiresValidationContext => true;

    public string FormatErrorMessage(string name, IEnumerable<string> values)
    {
        return string.Format(CultureInfo.CurrentCulture, ErrorMessageString, name, string.Join(", ", values));
    }

    protected override ValidationResult? IsValid(object? value, ValidationContext context)
    {

        var property = string.IsNullOrEmpty(context.MemberName) ? null : context.ObjectType.GetProperty(context.MemberName);

        // Decides whether this property is set: with no matching property the passed value must be
        // non-null; otherwise the nullable or default rule applies to it.
        if (property == null ? value != null : property.PropertyType.CanBeNull() && value != null || !property.PropertyType.CanBeNull() && !property.GetValue(context.ObjectInstance)!.Equals(property.PropertyType.GetDefault()))
        {
            
            // Collects the listed properties that are set; names with no matching property read as
            // null and drop out. With A set and list [B, C] where only C is set, the message names
            // just C.
            var otherValues = Properties.Select(x =>
            {
                var otherProperty = context.ObjectType.GetProperty(x);
                var otherPropertyValue = otherProperty?.GetValue(context.ObjectInstance);

                if (otherProperty != null && otherProperty.PropertyType.CanBeNull())
                {
                    // nullable has HasValue == true
                    if (otherPropertyValue != null)
                    {
                        return otherProperty.Name;
                    }

                }
                else if (otherPropertyValue != null && !otherPropertyValue.Equals(otherProperty!.PropertyType.GetDefault()))
                {
                    return otherProperty.Name;
                }

                return null;
            }).Where(x => x != null).Select(x => x!).ToList();

            if (otherValues.Any())
            {
                return new ValidationResult(FormatErrorMessage(context.DisplayName, otherValues), [context.MemberName!]);
            }
        }

        return ValidationResult.Success;
    }

}
