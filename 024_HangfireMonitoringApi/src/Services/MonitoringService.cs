/*
 * Serves Hangfire job monitoring data: queue and state pages with their totals, recurring jobs,
 * and single-job details. Most lists and counts come straight from the injected IMonitoringApi,
 * while the retry, awaiting and recurring queries open a short-lived connection from the
 * JobStorage and read its sets directly. Before returning, each method tags the DateTime fields it
 * touches as UTC. FindById also merges console text lines into each processing state's history.
 * The connection-based queries need a JobStorageConnection, and only the recurring methods fall
 * back when that is unavailable.
 */
using Hangfire.Monitoring.Api.Models;
using Hangfire.Storage;
using Hangfire.Storage.Monitoring;
using System;
using System.Collections.Generic;
using System.Linq;
using Hangfire.Console;
using Hangfire.States;
using Hangfire.Console.Monitoring;
using Hangfire.Common;
// The project's own type, not Hangfire.Storage.Monitoring.AwaitingJobDto.
using AwaitingJobDto = Hangfire.Monitoring.Api.Models.AwaitingJobDto;

namespace Hangfire.Monitoring.Api.Services
{
    public class MonitoringService : IMonitoringService
    {
        /// <summary>
        /// Opens a new storage connection for each connection-based call and supplies the console
        /// API; the calling method's using block disposes what it opens.
        /// </summary>
        private readonly JobStorage _jobStorage;
        /// <summary>
        /// Answers the queue and state list and count queries without opening a connection here.
        /// </summary>
        private readonly IMonitoringApi _api;

        public MonitoringService(IMonitoringApi api, JobStorage jobStorage)
        {
            // Both dependencies are required, so a null fails at construction rather than on the
            // first query.
            if (api == null) throw new ArgumentNullException(nameof(api));
            if (jobStorage == null) throw new ArgumentNullException(nameof(jobStorage));

            _jobStorage = jobStorage;
            _api = api;
        }

        public long GetTotalEnqueuedCount(string queue)
        {
            // An empty queue name is rejected with ArgumentNullException, just like a null one.
            if (string.IsNullOrEmpty(queue)) throw new ArgumentNullException(nameof(queue));

            return _api.EnqueuedCount(queue);
        }

        public JobList<EnqueuedJobDto> GetEnqueued(string queue, int from, int perPage)
        {
            if (string.IsNullOrEmpty(queue)) throw new ArgumentNullException(nameof(queue));
            // The page's DTOs are changed in place in the loop below, and the same list is
            // returned.
            var jobs = _api.EnqueuedJobs(queue, from, perPage);
            foreach (var job in jobs)
            {
                if (job.Value.EnqueuedAt.HasValue)
                {
                    // SpecifyKind changes only the Kind and never shifts the clock value: 10:00
                    // Unspecified becomes 10:00 Utc, so ToUniversalTime no longer treats it as
                    // local time.
                    job.Value.EnqueuedAt = DateTime.SpecifyKind(job.Value.EnqueuedAt.Value, DateTimeKind.Utc);
                }
            }
            return jobs;
        }

        public JobList<FetchedJobDto> GetFetched(string queue, int from, int perPage)
        {
            if (string.IsNullOrEmpty(queue)) throw new ArgumentNullException(nameof(queue));
            var jobs = _api.FetchedJobs(queue, from, perPage);
            foreach (var job in jobs)
            {
                if (job.Value.FetchedAt.HasValue)
                {
                    job.Value.FetchedAt = DateTime.SpecifyKind(job.Value.FetchedAt.Value, DateTimeKind.Utc);
                }
            }
            return jobs;
        }

        public long GetTotalFetchedCount(string queue)
        {
            if (string.IsNullOrEmpty(queue)) throw new ArgumentNullException(nameof(queue));
            return _api.FetchedCount(queue);
        }

        /// <summary>
        /// Builds each retry row from three reads per job id: the set member, its job data and its
        /// current state data.
        /// </summary>
        public JobList<RetryJobDto> GetRetry(int from, int perPage)
        {
            using (var connection = GetStorageConnection())
            {
                var stor = GetJobStorageConnection(connection);
                // The set range's end index is inclusive, so from = 20 and perPage = 10 reads
                // members 20 through 29. A non-JobStorageConnection makes GetJobStorageConnection
                // throw NotSupportedException here, with no fallback.
                return new JobList<RetryJobDto>(stor.GetRangeFromSet("retries", from, from + perPage - 1).Select(x =>
                {
                    var job = stor.GetJobData(x);
                    var stateData = stor.GetStateData(x);
                    string enqueueAt = null;
                    // If the state, its data or the EnqueueAt key is missing, enqueueAt stays
                    // null.
                    stateData?.Data?.TryGetValue("EnqueueAt", out enqueueAt);
                    // When no EnqueueAt value was found, RetryAt becomes default(DateTime) tagged
                    // UTC instead of null.
                    return new KeyValuePair<string, RetryJobDto>(x, new RetryJobDto
                    {
                        CreatedAt = DateTime.SpecifyKind(job.CreatedAt, DateTimeKind.Utc),
                        State = job.State,
                        Job = job.Job,
                        Reason = stateData?.Reason,
                        RetryAt = DateTime.SpecifyKind(enqueueAt != null ? JobHelper.DeserializeDateTime(enqueueAt) : default(DateTime), DateTimeKind.Utc)
                    });
                }));
            }
        }

        public long GetTotalRetryCount()
        {
            using (var connection = GetStorageConnection())
                return GetJobStorageConnection(connection).GetSetCount("retries");
        }

        /// <summary>
        /// Loads every recurring job and takes the first whose Id matches exactly, so the cost
        /// grows with the total number of recurring jobs. It returns null when none match.
        /// </summary>
        public RecurringJobDto GetRecurringById(string id)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));
            using (var connection = GetStorageConnection())
            {
                var job = connection.GetRecurringJobs().FirstOrDefault(x => x.Id == id);
                if (job != null)
                {
                    if (job.CreatedAt.HasValue)
                    {
                        job.CreatedAt = DateTime.SpecifyKind(job.CreatedAt.Value, DateTimeKind.Utc);
                    }
                    if (job.LastExecution.HasValue)
                    {
                        job.LastExecution = DateTime.SpecifyKind(job.LastExecution.Value, DateTimeKind.Utc);
                    }
                    if (job.NextExecution.HasValue)
                    {
                        job.NextExecution = DateTime.SpecifyKind(job.NextExecution.Value, DateTimeKind.Utc);
                    }
                }
                return job;
            }
        }

        public long GetTotalRecurringCount()
        {
            using (var connection = GetStorageConnection())
            {
                try
                {
                    // NotSupportedException can come from the cast check in
                    // GetJobStorageConnection, and the catch below also handles it if
                    // GetRecurringJobCount throws it.
                    return GetJobStorageConnection(connection).GetRecurringJobCount();
                }
                catch (NotSupportedException)
                {
                    // Fallback: counts by loading the full recurring job list.
                    return connection.GetRecurringJobs().Count;
                }
            }
        }

        public IList<RecurringJobDto> GetRecurring(int from, int perPage)
        {
            using (var connection = GetStorageConnection())
            {
                try
                {
                    // Inclusive end index, as with the set ranges: from = 0 and perPage = 5 asks
                    // for jobs 0 through 4.
                    var jobs = GetJobStorageConnection(connection).GetRecurringJobs(from, from + perPage - 1);
                    foreach (var job in jobs)
                    {
                        if (job.CreatedAt.HasValue)
                        {
                            job.CreatedAt = DateTime.SpecifyKind(job.CreatedAt.Value, DateTimeKind.Utc);
                        }
                        if (job.LastExecution.HasValue)
                        {
                            job.LastExecution = DateTime.SpecifyKind(job.LastExecution.Value, DateTimeKind.Utc);
                        }
                        if (job.NextExecution.HasValue)
                        {
                            job.NextExecution = DateTime.SpecifyKind(job.NextExecution.Value, DateTimeKind.Utc);
                        }
                    }
                    return jobs;
                }
                catch (NotSupportedException)
                {
                    // The fallback returns the connection's full recurring list as is, without
                    // from and perPage and without the UTC tagging above.
                    return connection.GetRecurringJobs();
                }
            }
        }

        /// <summary>
        /// Each member of the awaiting set gives one row, filled from its job data and its current
        /// state data. Rows are materialized with ToList while the connection is still open.
        /// </summary>
        public JobList<AwaitingJobDto> GetAwaiting(int from, int perPage)
        {
            using (var connection = GetStorageConnection())
            {
                var stor = GetJobStorageConnection(connection);
                return new JobList<AwaitingJobDto>(stor.GetRangeFromSet("awaiting", from, from + perPage - 1).Select(x =>
                {
                    var job = stor.GetJobData(x);
                    var stateData = stor.GetStateData(x);
                    string options = null, parentId = null;
                    // Options and ParentId stay null when the state, its data or the key is
                    // missing.
                    stateData?.Data?.TryGetValue("Options", out options);
                    stateData?.Data?.TryGetValue("ParentId", out parentId);
                    // A job can still be in the awaiting set after its state has moved on, so
                    // InAwaitingState is true only when the current state name equals
                    // AwaitingState.StateName.
                    var dto = new AwaitingJobDto
                    {
                        CreatedAt = DateTime.SpecifyKind(job.CreatedAt, DateTimeKind.Utc),
                        InAwaitingState = stateData?.Name == AwaitingState.StateName,
                        Job = job.Job,
                        Options = options,
                        ParentId = parentId,
                    };

                    if (dto.InAwaitingState && stateData != null)
                    {
                        // For a job that is still awaiting, a second state lookup by the stored
                        // parent id gives the parent's current state name.
                        var parent = stor.GetStateData(stateData.Data["ParentId"]);
                        dto.ParentState = parent.Name;
                    }

                    return new KeyValuePair<string, AwaitingJobDto>(x, dto);
                }).ToList());
            }
        }
        public long GetTotalAwaitingCount()
        {
            using (var connection = GetStorageConnection())
                return GetJobStorageConnection(connection).GetSetCount("awaiting");
        }

        public JobList<DeletedJobDto> GetDeleted(int from, int perPage)
        {
            // Same in-place UTC tagging as the queue pages, applied to DeletedAt.
            var jobs = _api.DeletedJobs(from, perPage);
            foreach (var job in jobs)
            {
                if (job.Value.DeletedAt.HasValue)
                {
                    job.Value.DeletedAt = DateTime.SpecifyKind(job.Value.DeletedAt.Value, DateTimeKind.Utc);
                }
            }
            return jobs;
        }

        public long GetTotalDeletedCount()
        {
            return _api.DeletedListCount();
        }

        public JobList<ProcessingJobDto> GetProcessing(int from, int perPage)
        {
            // StartedAt is tagged UTC the same way for the processing page.
            var jobs = _api.ProcessingJobs(from, perPage);
            foreach (var job in jobs)
            {
                if (job.Value.StartedAt.HasValue)
                {
                    job.Value.StartedAt = DateTime.SpecifyKind(job.Value.StartedAt.Value, DateTimeKind.Utc);
                }
            }
            return jobs;
        }

        public long GetTotalProcessingCount()
        {
            return _api.ProcessingCount();
        }

        public JobList<FailedJobDto> GetFailed(int from, int perPage)
        {
            // FailedAt is tagged UTC the same way for the failed page.
            var jobs = _api.FailedJobs(from, perPage);
            foreach (var job in jobs)
            {
                if (job.Value.FailedAt.HasValue)
                {
                    job.Value.FailedAt = DateTime.SpecifyKind(job.Value.FailedAt.Value, DateTimeKind.Utc);
                }
            }
            return jobs;
        }

        public long GetTotalFailedCount()
        {
            return _api.FailedCount();
        }

        public JobList<ScheduledJobDto> GetScheduled(int from, int perPage)
        {
            // ScheduledAt is tagged UTC the same way for the scheduled page.
            var jobs = _api.ScheduledJobs(from, perPage);
            foreach (var job in jobs)
            {
                if (job.Value.ScheduledAt.HasValue)
                {
                    job.Value.ScheduledAt = DateTime.SpecifyKind(job.Value.ScheduledAt.Value, DateTimeKind.Utc);
                }
            }
            return jobs;
        }

        public long GetTotalScheduledCount()
        {
            return _api.ScheduledCount();
        }

        public JobList<SucceededJobDto> GetSucceeded(int from, int perPage)
        {
            // SucceededAt is tagged UTC the same way for the succeeded page.
            var jobs = _api.SucceededJobs(from, perPage);
            foreach (var job in jobs)
            {
                if (job.Value.SucceededAt.HasValue)
                {
                    job.Value.SucceededAt = DateTime.SpecifyKind(job.Value.SucceededAt.Value, DateTimeKind.Utc);
                }
            }
            return jobs;
        }

        public long GetTotalSucceededCount()
        {
            return _api.SucceededListCount();
        }

        /// <summary>
        /// Returns null for an unknown id. Otherwise each Processing entry in the job's history is
        /// swapped for a richer DTO that carries the console lines written during that run.
        /// </summary>
        public JobDetails FindById(string id)
        {
            if (string.IsNullOrEmpty(id)) throw new ArgumentNullException(nameof(id));

            var jobDetailDto = _api.JobDetails(id);

            if (jobDetailDto == null) return null;

            // A single console API instance serves every processing entry and is disposed once the
            // loop ends.
            using (var consoleApi = GetConsoleApi())
            {
                //lets look for processing states and get History
                for (var i = 0; i < jobDetailDto.History.Count; i++)
                {
                    // Only Processing entries are enriched; all other states stay unchanged.
                    if (jobDetailDto.History[i].StateName != ProcessingState.StateName) continue;
                    // The entry's StartedAt value sets the start time for the console lines, and
                    // only text lines are requested and cast to TextLineDto. Two processing
                    // entries (one retried run) therefore make two separate requests, each with
                    // its own start time.
                    var processingLines = consoleApi.GetLines(id, JobHelper.DeserializeDateTime(jobDetailDto.History[i].Data["StartedAt"]), LineType.Text).Cast<TextLineDto>();

                    // The loop indexes into the history so each entry can be replaced in place.
                    // The new DTO copies the original entry, and the console lines become its
                    // ProcessingHistory list of status text and timestamp pairs.
                    jobDetailDto.History[i] = new ProcessingStateHistoryDto(jobDetailDto.History[i])
                    {
                        ProcessingHistory = processingLines.Select(x => new JobProcessingStatus
                        {
                            Status = x.Text,
                            Time = x.Timestamp
                        }).ToList()
                    }; 

                }
            }

            // JobDetails holds the id together with the enriched details.
            return new JobDetails(id, jobDetailDto);
        }

        /// <summary>
        /// Each call returns a new connection that the caller must dispose.
        /// </summary>
        protected IStorageConnection GetStorageConnection()
        {
            return _jobStorage.GetConnection();
        }

        /// <summary>
        /// Narrows the connection to JobStorageConnection, whose set-range, set-count and
        /// recurring-range methods the queries need. Any other connection type throws
        /// NotSupportedException, which only the recurring methods catch.
        /// </summary>
        protected JobStorageConnection GetJobStorageConnection(IStorageConnection connection)
        {
            var stor = connection as JobStorageConnection;
            if (!(connection is JobStorageConnection))
                throw new NotSupportedException("Job Storage Connection Not Supported.");
            return stor;
        }

        /// <summary>
        /// Virtual, so a subclass can supply a different console source for FindById.
        /// </summary>
        protected virtual IConsoleApi GetConsoleApi()
        {
            return _jobStorage.GetConsoleApi();
        }
    }
}
