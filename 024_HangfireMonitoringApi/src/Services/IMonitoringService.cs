/*
 * Declares the read side that the jobs controller uses. For each job state it offers a paged list,
 * taking a zero-based offset and a page size, and a separate total count. It also offers lookups
 * by id.
 */
using System.Collections.Generic;
using Hangfire.Monitoring.Api.Models;
using Hangfire.Storage;
using Hangfire.Storage.Monitoring;
// The project's own type, not Hangfire.Storage.Monitoring.AwaitingJobDto.
using AwaitingJobDto = Hangfire.Monitoring.Api.Models.AwaitingJobDto;

namespace Hangfire.Monitoring.Api.Services
{
    public interface IMonitoringService
    {
        /// <summary>
        /// Queue-scoped counts and lists take the queue name from the route. The controller passes
        /// (page - 1) * perPage as from, so page 2 with 100 per page starts at offset 100.
        /// </summary>
        long GetTotalEnqueuedCount(string queue);
        JobList<EnqueuedJobDto> GetEnqueued(string queue, int from, int perPage);
        JobList<FetchedJobDto> GetFetched(string queue, int from, int perPage);
        long GetTotalFetchedCount(string queue);
        JobList<RetryJobDto> GetRetry(int from, int perPage);
        long GetTotalRetryCount();
        /// <summary>
        /// The controller answers 404 when this returns null.
        /// </summary>
        RecurringJobDto GetRecurringById(string id);
        long GetTotalRecurringCount();
        /// <summary>
        /// Recurring jobs come back as a plain IList rather than a JobList, matching the factory's
        /// IEnumerable overload.
        /// </summary>
        IList<RecurringJobDto> GetRecurring(int from, int perPage);
        JobList<AwaitingJobDto> GetAwaiting(int from, int perPage);
        long GetTotalAwaitingCount();
        JobList<DeletedJobDto> GetDeleted(int from, int perPage);
        long GetTotalDeletedCount();
        JobList<ProcessingJobDto> GetProcessing(int from, int perPage);
        long GetTotalProcessingCount();
        JobList<FailedJobDto> GetFailed(int from, int perPage);
        long GetTotalFailedCount();
        JobList<ScheduledJobDto> GetScheduled(int from, int perPage);
        long GetTotalScheduledCount();
        JobList<SucceededJobDto> GetSucceeded(int from, int perPage);
        long GetTotalSucceededCount();
        /// <summary>
        /// A null result makes the controller answer 404.
        /// </summary>
        JobDetails FindById(string id);
    }
}
