namespace Core.Attributes;

/// <summary>
/// The framework's range rule, with a switch for an exclusive minimum.
/// </summary>
public class RangeAttribute : System.ComponentModel.DataAnnotations.RangeAttribute
{
    public RangeAttribute(int minimum, int maximum) : base(minimum, maximum)
    {
    }

    public RangeAttribute(double minimum, double maximum) : base(minimum, maximum)
    {
    }

    public RangeAttribute(Type type, string minimum, string maximum) : base(type, minimum, maximum)
    {
    }

    /// <summary>
    /// False when a value equal to the minimum is out of range.
    /// </summary>
    public bool IncludeMinimum
    {
        get => !MinimumIsExclusive;
        set => MinimumIsExclusive = !value;
    }
}
