/*
 * Declares the mapping from Hangfire storage DTOs to HAL view models. Each single-item method
 * turns one DTO into its view model. Each paged overload turns a job list, with paging values and
 * a total, into an IPagedResource. Queues and servers map to resource collections.
 */
using System.Collections.Generic;
using Hal;
using Hangfire.Monitoring.Api.Models;
using Hangfire.Storage.Monitoring;
using Hangfire.Storage;
// The project's own type, not Hangfire.Storage.Monitoring.AwaitingJobDto.
using AwaitingJobDto = Hangfire.Monitoring.Api.Models.AwaitingJobDto;

namespace Hangfire.Monitoring.Api.ViewModels
{
    public interface IModelFactory
    {
      
        ResourceCollection<QueueViewModel> Create(IEnumerable<QueueWithTopEnqueuedJobsDto> models);

        QueueViewModel Create(QueueWithTopEnqueuedJobsDto model);

        JobViewModel Create(string id, JobDetailsDto model);

        StatisticsViewModel Create(StatisticsDto model);

        /// <summary>
        /// The controllers pass the page number, not an offset, in the parameter named from, along
        /// with a total taken from a separate count call.
        /// </summary>
        IPagedResource Create(JobList<SucceededJobDto> models, int from, int perPage, long total);

        /// <summary>
        /// Single-job overloads take the id next to the DTO, because each Hangfire JobList entry
        /// pairs a string id key with its DTO.
        /// </summary>
        SucceededJobViewModel Create(string id, SucceededJobDto model);

        ResourceCollection<ServerViewModel> Create(IEnumerable<ServerDto> models);

        ServerViewModel Create(ServerDto model);

        IPagedResource Create(JobList<ScheduledJobDto> models, int from, int perPage, long total);

        ScheduledJobViewModel Create(string id, ScheduledJobDto model);
        
        IPagedResource Create(JobList<FailedJobDto> models, int from, int perPage, long total);

        FailedJobViewModel Create(string id, FailedJobDto model);

        IPagedResource Create(JobList<DeletedJobDto> models, int from, int perPage, long total);

        DeletedJobViewModel Create(string id, DeletedJobDto model);

        IPagedResource Create(JobList<ProcessingJobDto> models, int from, int perPage, long total);

        ProcessingJobViewModel Create(string id, ProcessingJobDto model);

        IPagedResource Create(JobList<AwaitingJobDto> models, int from, int perPage, long total);

        AwaitingJobViewModel Create(string id, AwaitingJobDto model);
        
        /// <summary>
        /// Recurring jobs arrive as IEnumerable rather than JobList, so the single recurring
        /// overload maps without a separate id.
        /// </summary>
        IPagedResource Create(IEnumerable<RecurringJobDto> models, int from, int perPage, long total);

        RecurringJobViewModel Create(RecurringJobDto model);

        IPagedResource Create(JobList<RetryJobDto> models, int from, int perPage, long total);

        RetryJobViewModel Create(string id, RetryJobDto model);
        
        /// <summary>
        /// Queue-scoped overloads also take the queue name, which the controller passes from the
        /// route.
        /// </summary>
        IPagedResource Create(JobList<FetchedJobDto> models, string queue, int from, int perPage, long total);

        FetchedJobViewModel Create(string id, FetchedJobDto model);

        IPagedResource Create(JobList<EnqueuedJobDto> models, string queue, int from, int perPage, long total);

        EnqueuedJobViewModel Create(string id, EnqueuedJobDto model);
    }
}
