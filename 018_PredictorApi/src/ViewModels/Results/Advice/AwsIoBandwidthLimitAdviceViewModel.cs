using Predictor.Models.Results.Workload.Advice;

namespace Predictor.Api.ViewModels.Results.Advice
{
    /// <summary>
    /// Advice viewmodel for Io bound problems with bandwidth limit queueing in a AWS system.
    /// </summary>
    public class AwsIoBandwidthLimitAdviceViewModel : IoQueuingAdviceViewModel
    {
        /// <summary>
        /// Queuing against IO bandwidth limits in AWS <see cref="IAwsIoBandwidthLimitAdvice"/>
        /// </summary>
        public override AdviceCode AdviceCode => AdviceCode.AWSIoBandwidthLimit;
    }
}
