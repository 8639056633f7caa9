using Predictor.Models.Results.Workload.Advice;

namespace Predictor.Api.ViewModels.Results.Advice
{
    /// <summary>
    /// Viewmodel for VMWare vm queuing advice applicable for CPU bound problems both relating to across VM and host.
    /// </summary>
    public class VmWareVmCpuQueuingAdviceViewModel : WorkloadAdviceViewModel
    {
        /// <summary>
        /// Queuing in VM resources <see cref="IVmWareVmCpuQueuingAdvice"/>
        /// </summary>
        public override AdviceCode AdviceCode => AdviceCode.VMwareVMCpuQueuing;
        /// <inheritdoc cref="IVmWareVmCpuQueuingAdvice.CpuDelay"/>
        public decimal CpuDelay { get; set; }
    }
}
