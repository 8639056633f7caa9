/*
 * Profile of one cloud instance: a hardware definition and a discovered type written as
 * DiscoveredType, with the id excluded from JSON.
 */
using Newtonsoft.Json;

namespace Predictor.Models.Profile
{
    public class InstanceProfile : Core.Models.IModel<int>
    {
        [JsonIgnore]
        public int Id { get; set; }

        public Hardware.InstanceDefinition Definition { get; set; }

        [JsonProperty("DiscoveredType")]
        public DiscoveredInstance Discovered { get; set; }
    }
}
