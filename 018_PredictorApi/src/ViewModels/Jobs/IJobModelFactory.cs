using Predictor.Models;

namespace Predictor.Api.ViewModels.Jobs
{
    /// <summary>
    /// Factory of view models for the web api <see cref="IJobsController"/> implementation.
    /// </summary>
    public interface IJobModelFactory
    {
        /// <summary>
        /// Creates a view model from the specified job id.
        /// </summary>
        /// <param name="jobId">Model representing the jobId.</param>
        /// <returns>Created view model.</returns>
        JobStartedViewModel Create(int jobId);
        /// <summary>
        /// Creates a view model from the specified job status.
        /// </summary>
        /// <param name="job">Model representing the job status.</param>
        /// <returns>Created view model.</returns>
        JobStatusViewModel Create(JobStatus job);
    }
}
