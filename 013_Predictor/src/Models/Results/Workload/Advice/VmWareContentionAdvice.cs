/*
 * Workload advice for virtual machine contention, carrying a CpuDelay value and its own fixed
 * code.
 */
using Newtonsoft.Json;

namespace Predictor.Models.Results.Workload.Advice
{
    public class VmWareContentionAdvice : WorkloadAdvice
    {
        [JsonProperty("AdviceCode")]
        public override AdviceCode Code => AdviceCode.VMwareVMContention;

        public decimal CpuDelay { get; set; }
    }
}
