using Predictor.Models.Results.Workload.Advice;

namespace Predictor.Api.ViewModels.Results.Advice
{
    /// <summary>
    /// Viewmodel for VMWare vm queuing (Host CPU contention) advice applicable for CPU bound problems relating to resource pools outside of VM and host.
    /// </summary>
    public class VmWareHostCpuQueuingAdviceViewModel : WorkloadAdviceViewModel
    {
        /// <summary>
        /// Queuing at the Host level <see cref="IVmWareHostCpuQueuingAdvice"/>
        /// </summary>
        public override AdviceCode AdviceCode => AdviceCode.VMwareHostCpuQueuing;
        /// <inheritdoc cref="IVmWareHostCpuQueuingAdvice.CpuDelay"/>
        public decimal CpuDelay { get; set; }
    }
}
