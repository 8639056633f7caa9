using Predictor.Models.Results.Workload.Advice;

namespace Predictor.Api.ViewModels.Results.Advice
{
    /// <summary>
    /// Advice viewmodel for Io bound problems with bandwidth limit queueing in an Azure system.
    /// </summary>
    public class AzureIoBandwidthLimitAdviceViewModel : IoQueuingAdviceViewModel
    {
        /// <summary>
        /// Queuing against IO bandwidth limits in Azure <see cref="IAzureIoBandwidthLimitAdvice"/>
        /// </summary>
        public override AdviceCode AdviceCode => AdviceCode.AzureIoBandwidthLimit;
    }
}
