namespace Predictor.Api.ViewModels.Jobs
{
    using System.Collections.Generic;

    using Hal;

    /// <summary>
    /// Job status view model.
    /// </summary>
    public class JobStatusViewModel : Resource
    {
        /// <summary>
        /// Gets or sets the job id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the job status.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the reason the job is what status it is.
        /// </summary>
        public string Reason { get; set; }

        /// <summary>
        /// Gets or sets the history of the jobs states.
        /// </summary>
        public ICollection<JobStatusHistoryViewModel> History { get; set; }
    }
}
