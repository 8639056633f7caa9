/*
 * Health components, serialized by name as strings; Cpu and Io are written as "CPU" and "IO"
 * through their EnumMember values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Hre.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum HealthComponent
    {
        [EnumMember(Value = "CPU")]
        Cpu,
        [EnumMember(Value = "IO")]
        Io,
        FileSystem,
        Memory
    }
}
