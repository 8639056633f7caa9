namespace Predictor.Api.ViewModels.Jobs
{
    /// <summary>
    /// Job Status of a failed job.
    /// </summary>
    public class FailedJobStatusViewModel : JobStatusViewModel
    {
        /// <summary>
        /// Set by JobModelFactory to "Validation" or "Solver".
        /// </summary>
        public string FailureType { get; set; }

        /// <summary>
        /// Gets details about the failure.
        /// </summary>
        public IFailedJobReasonViewModel Detail { get; set; }
    }
}
