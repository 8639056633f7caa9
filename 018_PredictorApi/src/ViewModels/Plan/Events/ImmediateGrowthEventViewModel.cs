namespace Predictor.Api.ViewModels.Plan.Events
{
    using System.Collections.Generic;

    /// <summary>
    /// Data container for immediate growth events for the REST API.
    /// </summary>
    public class ImmediateGrowthEventViewModel : PlanEventViewModel
    {
        /// <summary>
        /// Gets or sets the systems.
        /// </summary>
        public ICollection<PlanEventSystemViewModel> Systems { get; set; }

        /// <summary>
        /// Gets or sets the workloads.
        /// </summary>
        public ICollection<PlanWorkloadViewModel> Workloads { get; set; }

        /// <summary>
        /// Gets or sets the virtual machines.
        /// </summary>
        public ICollection<PlanEventSystemViewModel> VirtualMachines { get; set; }

        /// <summary>
        /// Gets or sets the amount of growth that should occur.
        /// </summary>
        public decimal Growth { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the growth is permanent or temporary.
        /// </summary>
        public bool TemporaryGrowth { get; set; }
    }
}
