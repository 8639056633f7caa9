namespace Predictor.Api.ViewModels.Plan.Events
{
    using System.Collections.Generic;

    /// <summary>
    /// Data container for RemoveVirtualMachine events for the REST API.
    /// </summary>
    public class RemoveVirtualMachineEventViewModel : PlanEventViewModel
    {
        /// <summary>
        /// Gets or sets the Host System Name.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Gets or sets the Virtual Machine Names to remove.
        /// </summary>
        public ICollection<PlanEventSystemViewModel> Systems{ get; set; }
    }
}
