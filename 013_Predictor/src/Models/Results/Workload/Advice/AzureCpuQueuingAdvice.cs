/*
 * CPU queuing advice that reports the Azure CPU queuing code and keeps CpuDelay from its parent.
 */
using Newtonsoft.Json;

namespace Predictor.Models.Results.Workload.Advice
{
    public class AzureCpuQueuingAdvice : CpuQueuingAdvice
    {
        [JsonProperty("AdviceCode")]
        public override AdviceCode Code => AdviceCode.AzureCpuQueuing;
    }
}
