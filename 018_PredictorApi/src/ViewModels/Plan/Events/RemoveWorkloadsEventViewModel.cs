namespace Predictor.Api.ViewModels.Plan.Events
{
    using System.Collections.Generic;

    /// <summary>
    /// Data container for RemoveWorkload events for the REST API.
    /// </summary>
    public class RemoveWorkloadsEventViewModel : PlanEventViewModel
    {
        /// <summary>
        /// Gets or sets the System Name.
        /// </summary>
        public string System { get; set; }

        /// <summary>
        /// Gets or sets the Workloads to remove.
        /// </summary>
        public ICollection<string> Workloads { get; set; }
    }
}
