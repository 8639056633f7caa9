/*
 * Workload advice for CPU queuing inside a virtual machine, carrying a CpuDelay value and a fixed
 * code.
 */
using Newtonsoft.Json;

namespace Predictor.Models.Results.Workload.Advice
{
    public class VmWareVmCpuQueuingAdvice : WorkloadAdvice
    {
        [JsonProperty("AdviceCode")]
        public override AdviceCode Code => AdviceCode.VMwareVMCpuQueuing;

        public decimal CpuDelay { get; set; }
    }
}
