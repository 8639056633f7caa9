using Predictor.Models.Results.Workload.Advice;

namespace Predictor.Api.ViewModels.Results.Advice
{
    /// <summary>
    /// View model for CPU bandwidth queuing advice.
    /// CPU queuing advice is provided when <see cref="IWorkloadAdvice.CpuQueuing"/> indicates there is queue time directly due to the system being saturated for CPU.
    /// </summary>
    public class AwsCpuQueuingAdviceViewModel : CpuQueuingAdviceViewModel
    {
        /// <summary>
        /// Queuing against CPU bandwidth limits in AWS <see cref="IAwsCpuQueuingAdvice"/>
        /// </summary>
        public override AdviceCode AdviceCode => AdviceCode.AWSCpuQueuing;
    }
}
