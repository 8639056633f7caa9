/*
 * Workload advice for IO service, carrying an IoService value alongside its fixed code.
 */
using Newtonsoft.Json;

namespace Predictor.Models.Results.Workload.Advice
{
    public class IoServiceAdvice : WorkloadAdvice
    {
        [JsonProperty("AdviceCode")]
        public override AdviceCode Code => AdviceCode.IoService;

        public decimal IoService { get; set; }
    }
}
