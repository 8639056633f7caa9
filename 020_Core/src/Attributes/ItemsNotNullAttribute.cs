/*
 * Fails a collection that contains a null item or a blank string; non-collections pass, and a
 * plain string passes because its characters are never null.
 */
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace Core.Attributes;

public class ItemsNotNullAttribute : ValidationAttribute
{
    public override bool IsValid(object? value)
    {
        if (value is IEnumerable items)
        {
            return items.Cast<object>().All(item => item switch
            {
                string s => !string.IsNullOrWhiteSpace(s),
                not null => true,
                _ => false
            });
        }

        // Not a collection? Then no violation.
        return true;
    }
}
