namespace Predictor.Api.ViewModels.Plan.Events
{
    using Predictor.Models;

    /// <summary>
    /// Data container for a workload on a system in plan events for the REST API.
    /// </summary>
    public class PlanEventSystemWorkloadViewModel
    {
        /// <summary>
        /// Gets or sets the system name.
        /// </summary>
        public string System { get; set; }

        /// <summary>
        /// Gets or sets the workload name.
        /// </summary>
        public string Name { get; set; }
    }
}
