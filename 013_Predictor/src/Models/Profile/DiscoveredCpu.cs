/*
 * Discovered CPU data. Model and Type are excluded from JSON; what gets written is their combined
 * Name, Cores, Threads and Megahertz.
 */
using Extensions;
using Newtonsoft.Json;

namespace Predictor.Models.Profile
{
    public class DiscoveredCpu
    {
        /// <summary>
        /// C# treats a null part as empty, so a Type of "X" with no Model becomes " X" before
        /// TrimOrNull.
        /// </summary>
        public string Name => (Model + " " + Type).TrimOrNull();

        [JsonIgnore]
        public string Model { get; set; }

        [JsonIgnore]
        public string Type { get; set; }

        [JsonProperty("Cores")]
        public int? TotalCores { get; set; }

        public int? Threads { get; set; }

        [JsonProperty("Megahertz")]
        public int? MHz { get; set; }
    }
}
