namespace Predictor.Api.ViewModels.Plan.Events
{
    /// <summary>
    /// One part of a split: the workload, and the percent left on the source system.
    /// </summary>
    public class PlanSplitWorkloadViewModel
    {
        /// <summary>
        /// Gets or sets the workload name.
        /// </summary>
        public string Workload { get; set; }

        /// <summary>
        /// Gets or sets the percentage of the original workload to remain of the source system.
        /// </summary>
        public decimal Percent { get; set; }
    }
}
