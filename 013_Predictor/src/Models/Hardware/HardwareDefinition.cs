/*
 * Serves as the base of every hardware definition: a long Id kept out of JSON, a name, and a
 * platform written as its enum name under SystemType.
 */
using Newtonsoft.Json;
using Core.Models;
using Core.Serialization;

namespace Predictor.Models.Hardware
{
    public abstract class HardwareDefinition : IModel<long>
    {
        [JsonIgnore]
        public long Id { get; set; }

        public string Name { get; set; }

        [JsonProperty("SystemType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PlatformType Platform { get; set; }

        [JsonIgnore]
        public bool IsUserDefined { get; set; }
    }
}
