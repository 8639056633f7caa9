/*
 * Advice that capacity was exceeded, with a fixed code and a device list that starts empty.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Predictor.Models.Results.Workload.Advice
{
    public class CapacityExceededAdvice : BaseAdvice
    {
        [JsonProperty("AdviceCode")]
        public override AdviceCode Code => AdviceCode.CapacityExceeded;

        public IList<Device> Devices { get; set; } = new List<Device>();
    }
}
