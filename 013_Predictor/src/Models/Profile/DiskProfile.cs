/*
 * Profile of one disk: a name, a hardware definition, discovered details written as
 * DiscoveredType, and a server count defaulting to 1. The id is excluded from JSON.
 */
using Newtonsoft.Json;

namespace Predictor.Models.Profile
{
    public class DiskProfile : Core.Models.IModel<int>
    {
        [JsonIgnore]
        public int Id { get; set; }

        public string Name { get; set; }

        public Hardware.DiskDefinition Definition { get; set; }

        [JsonProperty("DiscoveredType")]
        public DiscoveredDisk Discovered { get; set; }

        public int Servers { get; set; } = 1;
    }
}
