/*
 * Health states, serialized as strings; Ok is written as "OK", which is what a caller's filter
 * must match.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Hre.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum HealthType
    {
        [EnumMember(Value = "OK")]
        Ok,
        Unhealthy,
        AtRisk
    }
}
