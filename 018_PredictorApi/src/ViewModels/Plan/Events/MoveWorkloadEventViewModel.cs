namespace Predictor.Api.ViewModels.Plan.Events
{
    using System.Collections.Generic;

    /// <summary>
    /// Data container for move workload events for the REST API.
    /// </summary>
    public class MoveWorkloadEventViewModel : PlanEventViewModel
    {
        /// <summary>
        /// Gets the destination system name.
        /// </summary>
        public string Destination { get; set; }

        /// <summary>
        /// Gets the destination virtual machine name.
        /// </summary>
        public string DestinationVm { get; set; }

        /// <summary>
        /// Gets the workload names.
        /// </summary>
        public ICollection<PlanEventSystemWorkloadViewModel> Workloads { get; set; }
    }
}
