using Predictor.Models.Results.Workload.Advice;

namespace Predictor.Api.ViewModels.Results.Advice
{
    /// <summary>
    /// CPU queuing advice is provided when <see cref="CpuQueuingAdviceViewModel.CpuFraction"/> indicates there is queue time directly attributable to CPU when the system is saturated.
    /// </summary>
    public class CpuQueuingAdviceViewModel : WorkloadAdviceViewModel
    {
        /// <summary>
        /// Queuing against CPU bandwidth limits <see cref="ICpuQueuingAdvice"/>
        /// </summary>
        public override AdviceCode AdviceCode => AdviceCode.CpuQueuing;
        /// <summary>
        /// Queue time in allocation of CPU resources (cpu delay) either due to the inability to allocate appropriate CPU resources or virtualisation overhead.
        /// </summary>
        public decimal CpuDelay { get; set; }
    }
}
