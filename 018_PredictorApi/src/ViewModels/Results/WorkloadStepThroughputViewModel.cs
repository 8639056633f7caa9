namespace Predictor.Api.ViewModels.Results
{
    /// <summary>
    /// Throughput at one projection step; nullable, so a step may carry no value.
    /// </summary>
    public class WorkloadStepThroughputViewModel
    {
        /// <summary>
        /// Gets or sets the step for the workload.
        /// </summary>
        public int Step { get; set; }
        /// <summary>
        /// Gets or sets the throughput for the step.
        /// </summary>
        public decimal? Throughput { get; set; }
    }
}
