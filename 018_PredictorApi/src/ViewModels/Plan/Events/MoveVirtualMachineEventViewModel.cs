namespace Predictor.Api.ViewModels.Plan.Events
{
    using System.Collections.Generic;

    using Predictor.Models.Events;

    /// <summary>
    /// Data container for MoveVirtualMachine events for the REST API.
    /// </summary>
    public class MoveVirtualMachineEventViewModel : PlanEventViewModel
    {
        /// <summary>
        /// Gets the source Host System Name.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Gets the destination Host System Name.
        /// </summary>
        public PlanEventSystemViewModel Destination { get; set; }

        /// <summary>
        /// Gets the system View Models.
        /// </summary>
        public ICollection<PlanEventSystemViewModel> Systems { get; set; }
    }
}
