using Predictor.Models.Results.Workload.Advice;

namespace Predictor.Api.ViewModels.Results.Advice
{
    /// <summary>
    /// IO bandwidth queuing advice is provided when the risk response <see cref="WorkloadAdviceViewModel.IoFraction"/> indicates there is queue time directly attributable to IO when the system is saturated.
    /// </summary>
    public class IoQueuingAdviceViewModel : WorkloadAdviceViewModel
    {
        /// <summary>
        /// Queuing against IO bandwidth limits <see cref="IIoQueuingAdvice"/>
        /// </summary>
        public override AdviceCode AdviceCode => AdviceCode.IoQueuing;
        /// <summary>
        /// Queue time in allocation of IO resources (io delay) due to non-availability.
        /// </summary>
        public decimal IoDelay { get; set; }
    }
}
