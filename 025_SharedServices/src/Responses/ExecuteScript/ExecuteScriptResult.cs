/*
 * Base shape shared by script execution results: the metric, the object, the time interval and the
 * names, with JSON keys "object-type" and "data-type" mapped explicitly.
 */
using Newtonsoft.Json;
using Shared.Services.Constraints;

namespace Shared.Services.Responses.ExecuteScript
{
    public abstract class ExecuteScriptResult
    {
        public ExecuteScriptMetric Metric { get; set; }

        [JsonProperty("object-type")]
        public string ObjectType { get; set; }

        public string Name { get; set; }
        public TimeInterval Interval { get; set; }

        [JsonProperty("data-type")]
        public string DataType { get; set; }

        public ExecuteScriptObject Object { get; set; }
    }
}
