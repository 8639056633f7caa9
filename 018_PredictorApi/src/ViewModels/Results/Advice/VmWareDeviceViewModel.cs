using System.Collections.Generic;
using Newtonsoft.Json;

namespace Predictor.Api.ViewModels.Results.Advice
{
    /// <summary>
    /// View model for VMWare VM device.
    /// Used when <see cref="Predictor.Models.Results.Workload.Advice.VmWareIoQueuingAdvice"/> identifies delay caused by the VM.
    /// </summary>
    public class VmWareDeviceViewModel : AdviceDeviceViewModel
    {
        /// <summary>
        /// The list of VMs, which are all originating queuing against the underlying VMWare data store.
        /// </summary>
        [JsonProperty("Vms")]
        public ICollection<string> VirtualMachines { get; set; }
    }
}
