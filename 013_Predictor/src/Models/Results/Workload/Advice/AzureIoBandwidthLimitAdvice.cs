/*
 * IO queuing advice that reports the Azure IO bandwidth limit code and keeps IoDelay from its
 * parent.
 */
using Newtonsoft.Json;

namespace Predictor.Models.Results.Workload.Advice
{
    public class AzureIoBandwidthLimitAdvice : IoQueuingAdvice
    {
        [JsonProperty("AdviceCode")]
        public override AdviceCode Code => AdviceCode.AzureIoBandwidthLimit;
    }
}
