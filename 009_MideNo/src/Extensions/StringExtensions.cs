using System;

namespace Extensions;

public static class StringExtensions
{
    /// <summary>
    /// The trimmed text, or null when nothing is left.
    /// </summary>
    public static string TrimOrNull(this string value)
    {
        var trimmed = value?.Trim();
        return string.IsNullOrEmpty(trimmed) ? null : trimmed;
    }

    /// <summary>
    /// Removes one trailing <paramref name="suffix"/>, compared as <paramref name="comparison"/> says.
    /// </summary>
    public static string TrimEnd(this string value, string suffix, StringComparison comparison)
    {
        if (value == null || string.IsNullOrEmpty(suffix) || !value.EndsWith(suffix, comparison))
            return value;

        return value[..^suffix.Length];
    }
}
