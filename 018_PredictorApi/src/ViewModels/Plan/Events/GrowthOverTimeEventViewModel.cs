namespace Predictor.Api.ViewModels.Plan.Events
{
    using System.Collections.Generic;

    using Predictor.Models.Events;

    /// <summary>
    /// Data container for growth over time events for the REST API.
    /// </summary>
    public class GrowthOverTimeEventViewModel : PlanEventViewModel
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
        /// Gets or sets the amount of growth that should occur in each step.
        /// </summary>
        public decimal Growth { get; set; }

        /// <summary>
        /// Gets or sets the type of growth that the above amount represents
        /// </summary>
        public string GrowthType { get; set; }

        /// <summary>
        /// Gets or sets the step where this growth should stop.
        /// </summary>
        public int StepEnd { get; set; }
    }
}
