/*
 * A device in advice that also lists virtual machine names, written to JSON as Vms.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Predictor.Models.Results.Workload.Advice
{
    public class VmWareDevice : Device
    {
        [JsonProperty("Vms")]
        public IList<string> VirtualMachines { get; set; }
    }
}
