/*
 * Kinds of KPI run, serialized as strings: health, risk or efficiency.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Hre.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum KpiRunType
    {
        Health,
        Risk,
        Efficiency
    }
}
