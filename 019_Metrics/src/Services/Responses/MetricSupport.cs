/*
 * Describes one supported metric for Newtonsoft.Json deserialization, including its group, data
 * type, units and cacheable and interval-dependent flags. Properties whose JSON keys contain
 * spaces are mapped with JsonProperty, and the rest bind by their own names.
 */
using Newtonsoft.Json;

namespace Metrics.Services.Responses
{
    public class MetricSupport
    {
        [JsonProperty("Display Name")]
        public string DisplayName { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public string Description { get; set; }

        [JsonProperty("Metric Group")]
        public string MetricGroup { get; set; }

        public bool Cacheable { get; set; }

        [JsonProperty("Data Type")]
        public string DataType { get; set; }

        public string Units { get; set; }

        [JsonProperty("Interval Dependent")]
        public bool IntervalDependent { get; set; }
    }
}
