/*
 * Workload advice for IO queuing, carrying an IoDelay value alongside its fixed code.
 */
using Newtonsoft.Json;

namespace Predictor.Models.Results.Workload.Advice
{
    public class IoQueuingAdvice : WorkloadAdvice
    {
        [JsonProperty("AdviceCode")]
        public override AdviceCode Code => AdviceCode.IoQueuing;

        public decimal IoDelay { get; set; }
    }
}
