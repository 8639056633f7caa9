/*
 * Workload advice for CPU queuing, carrying a CpuDelay value alongside its fixed code.
 */
using Newtonsoft.Json;

namespace Predictor.Models.Results.Workload.Advice
{
    public class CpuQueuingAdvice : WorkloadAdvice
    {
        [JsonProperty("AdviceCode")]
        public override AdviceCode Code => AdviceCode.CpuQueuing;

        public decimal CpuDelay { get; set; }
    }
}
