using Predictor.Models.Results.Workload.Advice;

namespace Predictor.Api.ViewModels.Results.Advice
{
    /// <summary>
    /// IO service advice is provided when <see cref="IoServiceAdviceViewModel.IoFraction"/> indicates there is queue time directly attributable to IO when the system is saturated.
    /// </summary>
    public class IoServiceAdviceViewModel : WorkloadAdviceViewModel
    {
        /// <summary>
        /// Increase in response time due to IO service <see cref="IIoServiceAdvice"/>
        /// </summary>
        public override AdviceCode AdviceCode => AdviceCode.IoService;
        /// <summary>
        /// Service time for IO resources (io service) as a result of sufficient IO resources.
        /// </summary>
        public decimal IoService { get; set; }
    }
}
