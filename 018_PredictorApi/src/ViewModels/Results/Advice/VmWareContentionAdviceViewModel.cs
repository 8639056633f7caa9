using Predictor.Models.Results.Workload.Advice;

namespace Predictor.Api.ViewModels.Results.Advice
{
    /// <summary>
    /// Viewmodel for VMWare vm queuing (Host CPU contention) advice applicable for CPU bound problems relating to resource pools outside of VM and host.
    /// </summary>
    public class VmWareContentionAdviceViewModel : WorkloadAdviceViewModel
    {
        /// <summary>
        /// Queuing due to contention <see cref="IVmWareContentionAdvice"/>
        /// </summary>
        public override AdviceCode AdviceCode => AdviceCode.VMwareVMContention;
        /// <inheritdoc cref="IVmWareContentionAdvice.CpuDelay"/>
        public decimal CpuDelay { get; set; }
    }
}
