namespace Predictor.Api.ViewModels.Plan.Events
{
    using System.Collections.Generic;

    /// <summary>
    /// Data container for Split Workload events for the REST API.
    /// </summary>
    public class SplitWorkloadEventViewModel : PlanEventViewModel
    {
        /// <summary>
        /// Gets or sets the workload to split.
        /// </summary>
        public PlanEventSystemWorkloadViewModel Workload { get; set; }

        /// <summary>
        /// Gets or sets the split workloads.
        /// </summary>
        public ICollection<PlanSplitWorkloadViewModel> Workloads { get; set; }
    }
}
