/*
 * One projection step for a workload: the step number, an optional risk score and throughput, and
 * breakdowns. These are written to JSON as step, risk and responseBreakdown.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Predictor.Models.Results.Workload
{
    public class Step
    {
        [JsonProperty("step")]
        public int StepNumber { get; set; }

        [JsonProperty("risk")]
        public decimal? RiskScore { get; set; }

        public decimal? Throughput { get; set; }

        [JsonProperty("responseBreakdown")]
        public IList<Breakdown> Breakdowns { get; set; } = new List<Breakdown>();
    }
}
