using System.Collections.Generic;
using Newtonsoft.Json;
using Predictor.Models.Results.Workload.Advice;

namespace Predictor.Api.ViewModels.Results.Advice
{
    /// <summary>
    /// Viewmodel for advice VMWare for Io Queuing
    /// </summary>
    public class VmWareIoQueuingAdviceViewModel : WorkloadAdviceViewModel
    {
        /// <summary>
        /// Implicit virtualisation queuing (IO Delay) <see cref="IVmWareIoQueuingAdvice"/>
        /// </summary>
        public override AdviceCode AdviceCode => AdviceCode.VMwareIoQueuing;
        /// <inheritdoc cref="IVmWareIoQueuingAdvice.IoDelay"/>
        public decimal IoDelay { get; set; }
        /// <summary>
        /// Virtual Machine devices with the IO storage device information attached <see cref="IVmWareIoQueuingAdvice.Devices"/>
        /// </summary>
        [JsonProperty("VmDevices")]
        public ICollection<VmWareDeviceViewModel> Devices { get; set; }
    }
}
