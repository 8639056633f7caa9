/*
 * Capacity-exceeded advice with its fixed code and the affected devices.
 */
using System.Collections.Generic;
using Predictor.Models.Results.Workload.Advice;

namespace Predictor.Api.ViewModels.Results.Advice
{
    public class CapacityExceededAdviceViewModel : AdviceViewModel
    {
        public override AdviceCode AdviceCode => AdviceCode.CapacityExceeded;
        /// <summary>
        /// Starts empty, so it is not null when no devices are added.
        /// </summary>
        public ICollection<AdviceDeviceViewModel> Devices { get; set; } = new List<AdviceDeviceViewModel>();
    }
}
