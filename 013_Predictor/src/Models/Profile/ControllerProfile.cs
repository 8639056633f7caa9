/*
 * Profile of one controller, holding a name, a hardware definition, discovered details and a
 * server count that defaults to 1.
 */
using Newtonsoft.Json;

namespace Predictor.Models.Profile
{
    public class ControllerProfile : Core.Models.IModel<int>
    {
        [JsonIgnore]
        public int Id { get; set; }

        public string Name { get; set; }

        public Hardware.ControllerDefinition Definition { get; set; }

        /// <summary>
        /// Written to JSON under DiscoveredType rather than Discovered.
        /// </summary>
        [JsonProperty("DiscoveredType")]
        public DiscoveredController Discovered { get; set; }

        public int Servers { get; set; } = 1;
    }
}
