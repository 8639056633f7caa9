/*
 * Passes an enumerable, strings included, only if it yields at least one item; null or any
 * non-enumerable value gets the AllowNull setting.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace Core.Attributes;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
public class NotEmptyAttribute : ValidationAttribute
{

    public bool AllowNull { get; set; }

    public override bool IsValid(object? value)
    {
        if (value is IEnumerable enumerable) {
            return enumerable.GetEnumerator().MoveNext();
        }

        return AllowNull;
    }

}
