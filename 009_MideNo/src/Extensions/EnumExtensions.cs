using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Extensions;

public static class EnumExtensions
{
    /// <summary>
    /// The text a value travels as: its EnumMember value, else its name.
    /// </summary>
    public static string ToEnumValue(this Enum value)
    {
        var name = value.ToString();
        return value.GetType().GetField(name)?.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? name;
    }
}
