/*
 * Log severity levels for KPI entries, serialized as their names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Hre.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum KpiLogLevel
    {
        Error,
        Debug,
        Warn
    }
}
