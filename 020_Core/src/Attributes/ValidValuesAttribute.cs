/*
 * Checks that a value, or each separator-delimited part of it, is one of a fixed list of strings,
 * ints, longs or decimals. The constructor used fixes the element type, and each candidate is
 * converted to that type before it is compared.
 */
using System.ComponentModel.DataAnnotations;

namespace Core.Attributes;

public class ValidValuesAttribute : ValidationAttribute
{
    private readonly Type _type;

    public ValidValuesAttribute(params string[] values)
    {
        if (values == null)
            throw new ArgumentNullException(nameof(values));

        // _type records which constructor ran, and IsValueValid converts candidates to it.
        _type = typeof(string);
        Values = values.Cast<object>().ToList();
    }

    public ValidValuesAttribute(params int[] values)
    {
        if (values == null)
            throw new ArgumentNullException(nameof(values));

        _type = typeof(int);
        Values = values.Cast<object>().ToList();
    }

    public ValidValuesAttribute(params decimal[] values)
    {
        if (values == null)
            throw new ArgumentNullException(nameof(values));

        _type = typeof(decimal);
        Values = values.Cast<object>().ToList();
    }

    public ValidValuesAttribute(params long[] values)
    {
        if (values == null)
            throw new ArgumentNullException(nameof(values));

        _type = typeof(long);
        Values = values.Cast<object>().ToList();
    }

    public bool MultipleValues { get; set; }

    public string Seperator { get; set; } = ",";
    public bool IgnoreCase { get; set; } = true;

    public IList<object> Values { get; }

    public override bool IsValid(object? value)
    {
        if (value == null)
        {
            // A null value counts as valid.
            return true;
        }

        if (MultipleValues)
        {
            // Empty parts are dropped, so an empty string passes, because All over no parts is
            // true.
            return (value as string ?? value.ToString()!)
                .Split(new[] { Seperator }, StringSplitOptions.RemoveEmptyEntries)
                .All(IsValueValid);
        }

        return IsValueValid(value);
    }

    private bool IsValueValid(object value)
    {
        if (_type == typeof(string) && value is string stringValue)
        {
            return Values.Any(x => string.Equals((string)x, stringValue, 
                                              IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
        }

        // Other input is converted with Convert.ChangeType, so "2" checked against int values 1
        // and 2 matches, while input that cannot convert throws.
        return Values.Any(x => x.Equals(Convert.ChangeType(value, _type)));
    }
}
