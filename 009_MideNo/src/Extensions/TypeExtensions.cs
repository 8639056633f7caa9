using System;

namespace Extensions;

public static class TypeExtensions
{
    /// <summary>
    /// True for reference types and <see cref="Nullable{T}"/>.
    /// </summary>
    public static bool CanBeNull(this Type type) =>
        !type.IsValueType || Nullable.GetUnderlyingType(type) != null;

    /// <summary>
    /// The value of an unset field of the type: null for the types that can be null.
    /// </summary>
    public static object GetDefault(this Type type) =>
        type.CanBeNull() ? null : Activator.CreateInstance(type);
}
