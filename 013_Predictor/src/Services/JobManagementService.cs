namespace Predictor.Services
{
    using Core;
    using Core.Exceptions;
    using Hangfire.Monitoring.Api.Services;
    using Microsoft.Extensions.Logging;
    using Models;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Jobs;
    using Hangfire.Monitoring.Api.Models;

    /// <summary>
    /// Provides extended methods for job management.
    /// </summary>
    public class JobManagementService : IJobManagementService
    {
        /// <summary>
        /// The Hangfire Monitoring API job service.
        /// </summary>
        private readonly IJobService _jobService;

        /// <summary>
        /// The prediction service.
        /// </summary>
        private readonly IPredictionService _predictionService;

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly ILogger<JobManagementService> _logger;

        /// <summary>
        /// Creates a new instance of the <see cref="JobManagementService"/> class.
        /// </summary>
        /// <param name="jobService">The Hangfire Monitoring API job service.</param>
        /// <param name="predictionService">The prediction service.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        public JobManagementService(IJobService jobService,
            IPredictionService predictionService,
            ILoggerFactory loggerFactory)
        {
            // The factory is checked on its own because it is dereferenced below rather than
            // stored, so a null factory is reported before the other arguments are looked at.
            if (loggerFactory is null) throw new ArgumentNullException(nameof(loggerFactory));

            _jobService = jobService ?? throw new ArgumentNullException(nameof(jobService));
            _predictionService = predictionService ?? throw new ArgumentNullException(nameof(predictionService));
            _logger = loggerFactory.CreateLogger<JobManagementService>();
        }

        /// <inheritdoc />
        public Task<int> StartAsync(string jobName)
        {
            // The trace is written before validation, so a null or empty name is still logged.
            _logger.LogTrace($"Starting job '{jobName}'.");

            // An empty name is rejected with ArgumentNullException too, not ArgumentException.
            if (string.IsNullOrEmpty(jobName)) throw new ArgumentNullException(nameof(jobName));

            return _jobService.EnqueueAsync(jobName);
        }

        /// <inheritdoc />
        public Task<int> StartAsync<T>() where T : IJob
        {
            _logger.LogTrace($"Starting job type '{typeof(T)}'.");

            return _jobService.EnqueueAsync<T>();
        }

        /// <inheritdoc />
        public async Task<Result> CancelAsync(int jobId)
        {
            _logger.LogTrace($"Cancelling job '{jobId}'.");

            var job = await _jobService.FindByIdAsync(jobId);

            if (job is not null)
            {
                // A job already in the deleted state is not deleted a second time, but its
                // prediction cleanup below still runs.
                var alreadyDeleted = job.Status == Hangfire.States.DeletedState.StateName;

                if (!alreadyDeleted)
                {
                    _logger.LogDebug($"Job '{jobId}' was found.  Deleting.");

                    await _jobService.DeleteAsync(jobId);
                }                

                // Related data is removed only once the job has stopped; cancelling a running job
                // issues the delete, keeps its prediction and returns Success.
                if (!job.IsRunning)
                {
                    _logger.LogDebug($"Job '{jobId}' is not running.  Deleting any related data.");

                    // Only solve-model jobs have stored predictions; every other job type ends at
                    // Success once the delete has been issued.
                    if (job.Job.Type == typeof(SolvePredictionModelJob))
                    {
                        var prediction = await _predictionService.GetByJobIdAsync(jobId);

                        if (prediction is not null)
                        {
                            _logger.LogDebug($"Deleting prediction '{prediction.Id}' found for job '{jobId}'.");

                            return await _predictionService.DeleteByIdAsync(prediction.Id);
                        }
                        else if (alreadyDeleted)
                        {
                            // If the job is already deleted and there is no prediction to delete, return a not found result.

                            _logger.LogDebug($"Job '{jobId}' was found in the deleted state, and no results were found.");

                            return Result.Failure(new NotFoundException($"Job '{jobId}' was not found."));
                        }
                    }
                }

                // Also reached by a solve-model job that was live until now and has no prediction
                // stored.
                return Result.Success;
            }
            else
            {
                // The Hangfire record may be gone while its prediction remains, so removing that
                // prediction counts as a successful cancel.
                _logger.LogDebug($"Job '{jobId}' was not found.  Attempting to find data related to job.");

                var prediction = await _predictionService.GetByJobIdAsync(jobId);

                if (prediction is not null)
                {
                    _logger.LogDebug($"Deleting prediction '{prediction.Id}' found for job '{jobId}'.");

                    return await _predictionService.DeleteByIdAsync(prediction.Id);
                }

                _logger.LogError($"Job '{jobId}' was not found.");

                return Result.Failure(new NotFoundException($"Job '{jobId}' was not found."));
            }
        }

        /// <summary>
        /// Gets the status of a solve prediction model job.
        /// </summary>
        /// <param name="jobId">The job identifier to retrieve the status for.</param>
        /// <param name="job">The job details, if the job was found.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        private async Task<JobStatus> GetSolveModelJobStatusAsync(int jobId, JobDetails? job = null)
        {
            // The result is fetched first so that it can still be reported after the Hangfire
            // record has gone.
            var result = await _predictionService.GetResultForJobAsync(jobId);

            // Null means "not found": no live job record and no stored result. A deleted job with
            // a result is still reported.
            if (job is null || job.Status == Hangfire.States.DeletedState.StateName)
            {
                if (result is null)
                {
                    return null;
                }
            }

            // With no job record but a stored result, a status is made up with a single Succeeded
            // history entry so the result can be returned.
            var jobStatus = job is not null ? new JobStatus(job) : new JobStatus() 
            {
                Id = jobId.ToString(),
                History = new List<Hangfire.Storage.Monitoring.StateHistoryDto>()
                {
                    new Hangfire.Storage.Monitoring.StateHistoryDto()
                    {
                        StateName = Hangfire.States.SucceededState.StateName
                    }
                }
            };

            jobStatus.Result = result;

            return jobStatus;
        }

        /// <inheritdoc />
        public async Task<JobStatus> GetStatusByIdAsync(int jobId)
        {
            _logger.LogTrace($"Getting status for job '{jobId}'.");

            // Get the current status of the job, there may not be a result yet.
            var job = await _jobService.FindByIdAsync(jobId);

            if (job is null)
            {
                // The job was not found, it may have already been deleted.
                // If this is a prediction job, check if there is a result for it.

                _logger.LogTrace($"Job '{jobId}' was not found.  Trying to find any reults for job.");

                // Returns null when no result exists either.
                return await GetSolveModelJobStatusAsync(jobId);
            }

            _logger.LogTrace($"Job '{jobId}' was found.  Getting status for job type '{job.Job.Type}'.");

            if (job.Job.Type == typeof(SolvePredictionModelJob))
            {
                return await GetSolveModelJobStatusAsync(jobId, job);
            }

            // Jobs of other types report only their Hangfire state, with no result attached.
            return new JobStatus(job);
        }

        /// <inheritdoc />
        public async Task<Result> DeleteByIdAsync(int jobId)
        {
            _logger.LogTrace($"Deleting job '{jobId}'.");

            var job = await _jobService.FindByIdAsync(jobId);

            if (job is null)
            {
                _logger.LogDebug($"Job '{jobId}' was not found.  Attempting to find data related to job.");

                // A job missing from Hangfire can still be deleted through its stored result; not
                // found only when neither exists.
                var result = await _predictionService.GetResultForJobAsync(jobId);

                if (result is not null)
                {
                    var predictionId = (await _predictionService.GetByJobIdAsync(jobId)).Id;
                    _logger.LogDebug($"Deleting prediction '{predictionId}' found for job '{jobId}'.");

                    return await _predictionService.DeleteByIdAsync(predictionId);
                }

                return Result.Failure(new NotFoundException($"Job '{jobId}' was not found."));
            }

            // Running jobs are refused here; stopping them is left to CancelAsync.
            if (job.IsRunning)
            {
                _logger.LogDebug($"Job '{jobId}' is still running.  Cannot delete.");

                return Result.Failure(new InvalidOperationException($"Job '{jobId}' cannot be deleted because it is still running.  Use cancel to terminate job."));
            }

            var isJobDeleted = job.Status == Hangfire.States.DeletedState.StateName;

            // For solve-model jobs the Hangfire record is removed only when a result exists; an
            // unfinished job with no result has to be cancelled first.
            if (job.Job.Type == typeof(SolvePredictionModelJob))
            {
                var prediction = await _predictionService.GetResultForJobAsync(jobId);

                if (prediction is not null)
                {
                    // If the prediction was found, the job is done and we need to clean up rows related to the job itself.

                    await _jobService.DeleteAsync(jobId);

                    var predictionId = (await _predictionService.GetByJobIdAsync(jobId)).Id;
                    _logger.LogDebug($"Deleting prediction '{predictionId}' found for job '{jobId}'.");

                    return await _predictionService.DeleteByIdAsync(predictionId);
                }
                else if (isJobDeleted)
                {
                    // If the job is already deleted and there is no prediction to delete, return a not found result.

                    _logger.LogDebug($"Job '{jobId}' was found in the deleted state, and no results were found.");

                    return Result.Failure(new NotFoundException($"Job '{jobId}' was not found."));
                }
                else
                {
                    // If the prediction was not found, and the command is not in the deleted state, it was not completed
                    // thus, the prediction cannot be deleted.   It must be cancelled first.

                    _logger.LogDebug($"Job '{jobId}' has not completed.  Cannot delete.");

                    return Result.Failure(new InvalidOperationException($"Job '{jobId}' cannot be deleted because it has not completed.  Use cancel to terminate job."));
                }
            }
            else
            {
                // Other job types are deleted whatever their state, including one already in the
                // deleted state.
                await _jobService.DeleteAsync(jobId);

                return Result.Success;
            }
        }
    }
}
