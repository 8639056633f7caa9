using System.Collections;
using System.Globalization;

namespace Core.Attributes;

/// <summary>
/// Extends the framework MinLength check to any ICollection by item count, so 2 items against
/// length 3 fail. FormatErrorMessage picks its message from the flag set by an earlier IsValid
/// call.
/// </summary>
public class MinLengthAttribute(int length) : System.ComponentModel.DataAnnotations.MinLengthAttribute(length)
{
    private bool _isCollection;

    public override bool IsValid(object? value)
    {
        
        if (value is ICollection collection)
        {
            _isCollection = true;
            return collection.Count >= Length;
        }

        return base.IsValid(value);
    }

    public override string FormatErrorMessage(string name)
    {
        return _isCollection ? string.Format(CultureInfo.CurrentCulture, "The field {0} must have a minimum length of '{1}'.", name, Length) : base.FormatErrorMessage(name);
    }

}
