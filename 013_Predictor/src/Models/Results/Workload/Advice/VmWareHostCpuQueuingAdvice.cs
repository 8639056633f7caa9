/*
 * Workload advice for CPU queuing on a virtual machine host, carrying a CpuDelay value and a fixed
 * code.
 */
using Newtonsoft.Json;

namespace Predictor.Models.Results.Workload.Advice
{
    public class VmWareHostCpuQueuingAdvice : WorkloadAdvice
    {
        [JsonProperty("AdviceCode")]
        public override AdviceCode Code => AdviceCode.VMwareHostCpuQueuing;

        public decimal CpuDelay { get; set; }
    }
}
