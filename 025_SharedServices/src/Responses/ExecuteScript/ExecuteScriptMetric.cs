/*
 * Describes a metric reported by a script execution and classifies it into a MetricType.
 * GetMetricType checks in a fixed order: DataType "SeriesArray" gives Resource, a Path ending in
 * "(Aggregated)" gives Aggregate, DataType "TableData" gives Table, and anything else gives
 * Standard.
 */
using Newtonsoft.Json;
using Shared.Models.Metrics;

namespace Shared.Services.Responses.ExecuteScript
{
    public class ExecuteScriptMetric
    {
        public string Path { get; set; }
        public string Type { get; set; }

        [JsonProperty("data-type")]
        public string DataType { get; set; }
    }

    public static class ExecuteScriptMetricExtensions
    {
        public static MetricType GetMetricType(this ExecuteScriptMetric source)
        {
            if (source == null) throw new global::System.ArgumentNullException(nameof(source));
            // Checked first, so a SeriesArray with an aggregated path is still Resource; the
            // comparisons are case-sensitive.
            if (string.Equals(source.DataType, "SeriesArray"))
                return MetricType.Resource;
            if (source.Path?.EndsWith("(Aggregated)") ?? false)
                return MetricType.Aggregate;
            if (string.Equals(source.DataType, "TableData"))
                return MetricType.Table;
            return MetricType.Standard;
        }
    }
}
