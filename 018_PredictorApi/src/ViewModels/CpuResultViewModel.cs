/*
 * HAL resource pairing a CPU step total with a collection of per-step entries.
 */
using System.Collections.Generic;
using HalApi = Hal;

namespace Predictor.Api.ViewModels
{
    public class CpuResultViewModel : HalApi.Resource
    {
        public int TotalSteps { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public ICollection<CpuStepViewModel> Steps { get; set; } = new List<CpuStepViewModel>();
    }
}
