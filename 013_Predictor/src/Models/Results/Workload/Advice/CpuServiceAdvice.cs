/*
 * Workload advice for CPU service, carrying a CpuService value alongside its fixed code.
 */
using Newtonsoft.Json;

namespace Predictor.Models.Results.Workload.Advice
{
    public class CpuServiceAdvice : WorkloadAdvice
    {
        [JsonProperty("AdviceCode")]
        public override AdviceCode Code => AdviceCode.CpuService;

        public decimal CpuService { get; set; }
    }
}
