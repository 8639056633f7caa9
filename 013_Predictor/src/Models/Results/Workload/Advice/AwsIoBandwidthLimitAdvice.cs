/*
 * IO queuing advice that reports the AWS IO bandwidth limit code and keeps IoDelay from its
 * parent.
 */
using Newtonsoft.Json;

namespace Predictor.Models.Results.Workload.Advice
{
    public class AwsIoBandwidthLimitAdvice : IoQueuingAdvice
    {
        [JsonProperty("AdviceCode")]
        public override AdviceCode Code => AdviceCode.AWSIoBandwidthLimit;
    }
}
