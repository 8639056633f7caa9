using Newtonsoft.Json;

namespace Predictor.Models.Profile
{
    /// <summary>
    /// Id is not serialized; Discovered goes out as DiscoveredType.
    /// </summary>
    public class CpuProfile : Core.Models.IModel<int>
    {
        [JsonIgnore]
        public int Id { get; set; }

        public Hardware.CpuDefinition Definition { get; set; }

        [JsonProperty("DiscoveredType")]
        public DiscoveredCpu Discovered { get; set; }

        /// <summary>
        /// A shallow copy: the definition and discovered objects are shared.
        /// </summary>
        public CpuProfile Copy() => (CpuProfile)MemberwiseClone();
    }
}
