using System.Dynamic;

namespace Shared.Extensions;

public static class ObjectExtensions
{
    /// <summary>
    /// Sets a member of the dynamic object by name.
    /// </summary>
    public static void SetValue(this ExpandoObject source, string name, object value) =>
        ((IDictionary<string, object>)source)[name] = value;

    /// <summary>
    /// The last segment of a metric path: "/Model/CPU/CPU Usage" gives "CPU Usage".
    /// </summary>
    public static string GetMetricName(this string path) =>
        path?[(path.LastIndexOf('/') + 1)..];
}
