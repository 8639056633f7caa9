using System.Collections.Generic;

namespace Predictor.Api.ViewModels.Results.Advice
{
    /// <summary>
    /// View model for workload advice.
    /// Derived from this class are many workload advice view models for the different types of advice.
    /// </summary>
    public abstract class WorkloadAdviceViewModel : AdviceViewModel
    {
        /// <summary>
        /// The fraction of the queuing time attributable to CPU resource contention.
        /// </summary>
        /// <remarks>
        /// Defaults to 0 if the system is not saturated.
        /// </remarks>
        /// <example>1.0</example>
        public decimal CpuFraction { get; set; }
        /// <summary>
        /// The fraction of the queuing time attributable to IO resource contention.
        /// </summary>
        /// <remarks>
        /// Defaults to 0 if the system is not saturated.
        /// </remarks>
        /// <example>1.0</example>
        public decimal IoFraction { get; set; }
        /// <summary>
        /// Disks which were the source of queuing.
        /// </summary>
        public ICollection<AdviceDiskViewModel> Disks { get; set; } = new List<AdviceDiskViewModel>();
    }
}
