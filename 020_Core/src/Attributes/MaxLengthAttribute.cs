/*
 * Extends the framework MaxLength check to any ICollection by counting its items, with its own
 * message. IsValid must run before FormatErrorMessage, which reads the flag IsValid sets; once
 * set, the flag stays true for this instance.
 */
using System.Collections;
using System.Globalization;

namespace Core.Attributes;

public class MaxLengthAttribute(int length) : System.ComponentModel.DataAnnotations.MaxLengthAttribute(length) {

    private bool _isCollection;

    public override bool IsValid(object? value)
    {
        if (value is ICollection collection)
        {
            _isCollection = true;
            return collection.Count <= Length;
        }

        return base.IsValid(value);
    }

    public override string FormatErrorMessage(string name)
    {
        return _isCollection ? string.Format(CultureInfo.CurrentCulture, "The field {0} must have a maximum length of '{1}'.", name, Length) : base.FormatErrorMessage(name);
    }

}
