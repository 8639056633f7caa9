/*
 * Base of response breakdowns. Subclasses fix the type, Service and Delay are virtual so
 * subclasses may override them, and the attribute assigns WorkloadResultBreakdownJsonConverter for
 * JSON.
 */
using Predictor.Serialization;
using Newtonsoft.Json;

namespace Predictor.Models.Results.Workload
{
    [JsonConverter(typeof(WorkloadResultBreakdownJsonConverter))]
    public abstract class Breakdown
    {
        public abstract BreakdownType Type { get; }

        public virtual decimal Service { get; set; }

        public virtual decimal Delay { get; set; }
    }
}
