/*
 * Validates that a value is a defined member of the enum type given to the constructor, and builds
 * a message listing either the member names or their numbers.
 */
using System.ComponentModel.DataAnnotations;

namespace Core.Attributes;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public class IsDefinedAttribute : ValidationAttribute {

    public bool AllowNull { get; set; }
    public bool UseStrings { get; set; } = true;
    private readonly Type _type;

    /// <summary>
    /// A null or non-enum type is rejected here, so every later Enum call gets a real enum type.
    /// </summary>
    public IsDefinedAttribute(Type type) {
        
        if (type == null) {
            throw new ArgumentNullException(nameof(type));
        }

        if (!typeof(Enum).IsAssignableFrom(type)) {
            throw new ArgumentException($"Type '{type.FullName}' must be an enum.", nameof(type));
        }

        _type = type;
    }

    public override bool IsValid(object? value) {

        if (value == null)
        {
            return AllowNull;
        }

        // Enum.IsDefined accepts an enum value, its underlying integer or a member name string;
        // null is settled by AllowNull before this point.
        return Enum.IsDefined(_type, value);
    }

    public override string FormatErrorMessage(string name) {

        if (UseStrings) {
            return $"The field {name} must be one of the following values: {string.Join(", ", Enum.GetNames(_type))}.";
        }

        var values = Enum.GetValues(_type);
        var numbers = new List<int>();

        foreach (var value in values)
        {
            numbers.Add((int)value);
        }

        return $"The field {name} must be one of the following values: {string.Join(", ", numbers)}.";
    }

}
