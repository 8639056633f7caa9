/*
 * Workload name and its set, read from JSON "Workload" and "Workload_Set".
 */
using Newtonsoft.Json;

namespace Shared.Services.Responses.Workloads
{
    public class Workload
    {
        [JsonProperty("Workload_Set")]
        public string WorkloadSet { get; set; }

        [JsonProperty("Workload")]
        public string Name { get; set; }
    }
}
