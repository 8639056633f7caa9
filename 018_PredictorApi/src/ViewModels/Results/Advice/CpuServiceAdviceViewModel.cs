using Predictor.Models.Results.Workload.Advice;

namespace Predictor.Api.ViewModels.Results.Advice
{
    /// <summary>
    /// CPU service advice is provided when <see cref="CpuServiceAdviceViewModel.CpuFraction"/> indicates that CPU delay is directly attributable and the workload is not saturated.
    /// </summary>
    public class CpuServiceAdviceViewModel : WorkloadAdviceViewModel
    {
        /// <summary>
        /// Increase in response time due to CPU service <see cref="ICpuServiceAdvice"/>
        /// </summary>
        public override AdviceCode AdviceCode => AdviceCode.CpuService;
        /// <summary>
        /// Service time for CPU resources (cpu service) as a result of sufficient CPU resources.
        /// </summary>
        public decimal CpuService { get; set; }
    }
}
