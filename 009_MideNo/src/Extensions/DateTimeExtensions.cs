using System;

namespace Extensions;

/// <summary>
/// Conversions between dates and milliseconds since the Unix epoch.
/// </summary>
public static class DateTimeExtensions
{
    public static DateTimeOffset ToDateTimeOffset(this long milliseconds) =>
        DateTimeOffset.FromUnixTimeMilliseconds(milliseconds);

    public static DateTimeOffset? ToDateTimeOffset(this long? milliseconds) =>
        milliseconds?.ToDateTimeOffset();

    /// <summary>
    /// A time of unspecified kind is taken as UTC.
    /// </summary>
    public static long ToUnixTimeMilliseconds(this DateTime value) =>
        new DateTimeOffset(DateTime.SpecifyKind(value, value.Kind == DateTimeKind.Local ? DateTimeKind.Local : DateTimeKind.Utc))
            .ToUnixTimeMilliseconds();

    public static long? ToUnixTimeMilliseconds(this DateTime? value) =>
        value?.ToUnixTimeMilliseconds();

    public static long? ToUnixTimeMilliseconds(this DateTimeOffset? value) =>
        value?.ToUnixTimeMilliseconds();

    public static DateTime? ToDateTime(this long? milliseconds) =>
        milliseconds.HasValue ? DateTimeOffset.FromUnixTimeMilliseconds(milliseconds.Value).UtcDateTime : null;
}
