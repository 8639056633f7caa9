/*
 * Workload advice for IO queuing on virtual machines. It carries an IoDelay value and a device
 * list, written to JSON as VmDevices, which starts empty and names the virtual machines on each
 * device.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Predictor.Models.Results.Workload.Advice
{
    public class VmWareIoQueuingAdvice : WorkloadAdvice
    {
        [JsonProperty("AdviceCode")]
        public override AdviceCode Code => AdviceCode.VMwareIoQueuing;

        public decimal IoDelay { get; set; }

        [JsonProperty("VmDevices")]
        public IList<VmWareDevice> Devices { get; set; } = new List<VmWareDevice>();
    }
}
