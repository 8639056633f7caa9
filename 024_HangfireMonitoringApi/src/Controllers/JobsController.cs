using System;
using Hangfire.Monitoring.Api.Models;
using Hangfire.Monitoring.Api.Services;
using Hangfire.Monitoring.Api.ViewModels;
using Hangfire.States;
using Hangfire.Storage;
using Hangfire.Storage.Monitoring;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Core.Api.Controllers;

namespace Hangfire.Monitoring.Api.Controllers
{
    /// <summary>
    /// Job endpoints. There is no class-level route; each action's template contains [controller],
    /// so paths start with the controller name. The fetched and enqueued listings sit under
    /// queues/{queue}/ instead. Every action catches all exceptions and returns them through
    /// ServerError.
    /// </summary>
    public class JobsController : BaseApiController
    {
        private readonly IMonitoringService _service;
        private readonly IBackgroundJobClient _client;
        private readonly IRecurringJobManager _recurringManager;
        /// <summary>
        /// Not readonly because ModelFactory fills it lazily on first use.
        /// </summary>
        private IModelFactory _modelFactory;
        /// <summary>
        /// Null dependencies fail at construction rather than on the first request that needs them.
        /// The base class gets the logger factory, and Logger is then set to a logger categorised
        /// by this controller type.
        /// </summary>
        public JobsController(IMonitoringService service,
            IBackgroundJobClient client,
            IRecurringJobManager recurringManager,
            ILoggerFactory loggerFactory)
             : base(loggerFactory)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));
            if (client == null)
                throw new ArgumentNullException(nameof(client));
            if (recurringManager == null)
                throw new ArgumentNullException(nameof(recurringManager));

            _service = service;
            _client = client;
            _recurringManager = recurringManager;
            Logger = loggerFactory.CreateLogger<JobsController>();
        }

        /// <summary>
        /// Gets a job by id.
        /// </summary>
        /// <param name="id">The job id.</param>
        /// <returns>The <see cref="ActionResult"/>.</returns>
        /// <response code="200">Returned when the job is successfully retrieved</response>
        /// <response code="404">Returned if the job is not found</response>
        /// <response code="500">Returned if there was a server error retrieving the job</response>
        [HttpGet("[controller]/{id}", Name = "GetJobById")]
        public IActionResult Get(string id)
        {
            try
            {
                var model = _service.FindById(id);
                // A null result from FindById means no job has this id. This is the only path to
                // 404 here.
                if (model == null)
                    return NotFound($"Job '{id}' not found.");
                return Ok(ModelFactory.Create(id, model));
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get job '{id}'.", ex);
            }
        }

        /// <summary>
        /// Deletes a job.
        /// </summary>
        /// <param name="id">The job id.</param>
        /// <returns>The <see cref="ActionResult"/>.</returns>
        /// <response code="200">Returned when the job is successfully deleted</response>
        /// <response code="400">Returned if unable to delete job</response>
        /// <response code="500">Returned if there was a server error deleting the job</response>
        [HttpDelete("[controller]/{id}", Name = "DeleteJobById")]
        public IActionResult Delete(string id)
        {
            try
            {
                // A job is deleted by moving it to DeletedState, so it then shows up in the
                // deleted listing rather than disappearing. The reason text is recorded with the
                // state change.
                var result = _client.ChangeState(id, new DeletedState { Reason = "Triggered by api" });
                // ChangeState returns false when the new state was not applied, for instance when
                // no job has this id. That case is reported as 400, not 404.
                if (result)
                    return Ok();
                return BadRequest($"Unable to delete job '{id}'.");
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to delete job '{id}'.", ex);
            }
        }

        /// <summary>
        /// Requeues a job.
        /// </summary>
        /// <param name="id">The job id.</param>
        /// <returns>The <see cref="ActionResult"/>.</returns>
        /// <response code="200">Returned when the job is successfully requeued</response>
        /// <response code="400">Returned if the job was unable to be requeued</response>
        /// <response code="500">Returned if there was a server error requeuing the job</response>
        [HttpPost("[controller]/{id}/requeue", Name = "RequeueJob")]
        public IActionResult Requeue(string id)
        {
            try
            {
                // Requeue is the same state change with EnqueuedState. No expected state is given,
                // so it applies whatever the job's current state is.
                var result = _client.ChangeState(id, new EnqueuedState { Reason = "Triggered by api" });
                if (result)
                    return Ok();
                // This 400 body is an object with a Message property, while Delete returns a plain
                // string. Clients reading errors see both shapes.
                return BadRequest(new { Message = $"Unable to requeue job '{id}'." });
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to requeue job '{id}'.", ex);
            }
        }

        /// <summary>
        /// Gets all succeeded jobs.
        /// </summary>
        /// <param name="page">The page - defaults to 1.</param>
        /// <param name="perPage">The perPage - defaults to 100.</param>
        /// <returns>The <see cref="ActionResult"/>.</returns>
        /// <response code="200">Returned when the jobs are successfully retrieved</response>
        /// <response code="500">Returned if there was a server error retrieving the jobs</response>
        [HttpGet("[controller]/succeeded", Name = "SucceededJobs")]
        public IActionResult Succeeded(int page = 1, int perPage = 100)
        {
            try
            {
                // The total is read in a separate call before the page. Jobs that change state
                // between the two reads can leave total and page out of step. The other listings
                // use the same order.
                var total = _service.GetTotalSucceededCount();
                // GetFrom turns the 1-based page into a zero-based offset. perPage is passed
                // through unchanged as the count.
                var jobs = _service.GetSucceeded(GetFrom(page, perPage), perPage);
                return Ok(ModelFactory.Create(jobs, page, perPage, total));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get succeeded jobs.", ex);
            }
        }

        /// <summary>
        /// Gets all scheduled jobs.
        /// </summary>
        /// <param name="page">The page - defaults to 1.</param>
        /// <param name="perPage">The perPage - defaults to 100.</param>
        /// <returns>The <see cref="ActionResult"/>.</returns>
        /// <response code="200">Returned when the jobs are successfully retrieved</response>
        /// <response code="500">Returned if there was a server error retrieving the jobs</response>
        [HttpGet("[controller]/scheduled", Name = "ScheduledJobs")]
        public IActionResult Scheduled(int page = 1, int perPage = 100)
        {
            try
            {
                var total = _service.GetTotalScheduledCount();
                var jobs = _service.GetScheduled(GetFrom(page, perPage), perPage);
                return Ok(ModelFactory.Create(jobs, page, perPage, total));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get scheduled jobs.", ex);
            }
        }

        /// <summary>
        /// Gets all failed jobs.
        /// </summary>
        /// <param name="page">The page - defaults to 1.</param>
        /// <param name="perPage">The perPage - defaults to 100.</param>
        /// <returns>The <see cref="ActionResult"/>.</returns>
        /// <response code="200">Returned when the jobs are successfully retrieved</response>
        /// <response code="500">Returned if there was a server error retrieving the jobs</response>
        [HttpGet("[controller]/failed", Name = "FailedJobs")]
        public IActionResult Failed(int page = 1, int perPage = 100)
        {
            try
            {
                var total = _service.GetTotalFailedCount();
                var jobs = _service.GetFailed(GetFrom(page, perPage), perPage);
                return Ok(ModelFactory.Create(jobs, page, perPage, total));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get failed jobs.", ex);
            }
        }

        /// <summary>
        /// Gets all processing jobs.
        /// </summary>
        /// <param name="page">The page - defaults to 1.</param>
        /// <param name="perPage">The perPage - defaults to 100.</param>
        /// <returns>The <see cref="ActionResult"/>.</returns>
        /// <response code="200">Returned when the jobs are successfully retrieved</response>
        /// <response code="500">Returned if there was a server error retrieving the jobs</response>
        [HttpGet("[controller]/processing", Name = "ProcessingJobs")]
        public IActionResult Processing(int page = 1, int perPage = 100)
        {
            try
            {
                var total = _service.GetTotalProcessingCount();
                var jobs = _service.GetProcessing(GetFrom(page, perPage), perPage);
                return Ok(ModelFactory.Create(jobs, page, perPage, total));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get processing jobs.", ex);
            }
        }

        /// <summary>
        /// Gets all deleted jobs.
        /// </summary>
        /// <param name="page">The page - defaults to 1.</param>
        /// <param name="perPage">The perPage - defaults to 100.</param>
        /// <returns>The <see cref="ActionResult"/>.</returns>
        /// <response code="200">Returned when the jobs are successfully retrieved</response>
        /// <response code="500">Returned if there was a server error retrieving the jobs</response>
        [HttpGet("[controller]/deleted", Name = "DeletedJobs")]
        public IActionResult Deleted(int page = 1, int perPage = 100)
        {
            try
            {
                var total = _service.GetTotalDeletedCount();
                var jobs = _service.GetDeleted(GetFrom(page, perPage), perPage);
                return Ok(ModelFactory.Create(jobs, page, perPage, total));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get deleted jobs.", ex);
            }
        }

        /// <summary>
        /// Gets all awaiting jobs.
        /// </summary>
        /// <param name="page">The page - defaults to 1.</param>
        /// <param name="perPage">The perPage - defaults to 100.</param>
        /// <returns>The <see cref="ActionResult"/>.</returns>
        /// <response code="200">Returned when the jobs are successfully retrieved</response>
        /// <response code="500">Returned if there was a server error retrieving the jobs</response>
        [HttpGet("[controller]/awaiting", Name = "AwaitingJobs")]
        public IActionResult Awaiting(int page = 1, int perPage = 100)
        {
            try
            {
                var total = _service.GetTotalAwaitingCount();
                var jobs = _service.GetAwaiting(GetFrom(page, perPage), perPage);
                return Ok(ModelFactory.Create(jobs, page, perPage, total));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get awaiting jobs.", ex);
            }
        }

        /// <summary>
        /// Gets all recurring jobs.
        /// </summary>
        /// <param name="page">The page - defaults to 1.</param>
        /// <param name="perPage">The perPage - defaults to 100.</param>
        /// <returns>The <see cref="ActionResult"/>.</returns>
        /// <response code="200">Returned when the jobs are successfully retrieved</response>
        /// <response code="500">Returned if there was a server error retrieving the jobs</response>
        [HttpGet("[controller]/recurring", Name = "RecurringJobs")]
        public IActionResult Recurring(int page = 1, int perPage = 100)
        {
            try
            {
                var total = _service.GetTotalRecurringCount();
                // Recurring jobs come back as an IList rather than a JobList, so there is no
                // separate id key. The factory's IEnumerable overload takes them.
                var jobs = _service.GetRecurring(GetFrom(page, perPage), perPage);
                return Ok(ModelFactory.Create(jobs, page, perPage, total));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get recurring jobs.", ex);
            }
        }

        /// <summary>
        /// Gets a recurring job.
        /// </summary>
        /// <param name="id">The job id.</param>
        /// <returns>The <see cref="ActionResult"/>.</returns>
        /// <response code="200">Returned when the job is successfully retrieved</response>
        /// <response code="404">Returned if the job is not found</response>
        /// <response code="500">Returned if there was a server error retrieving the job</response>
        [HttpGet("[controller]/recurring/{id}", Name = "GetRecurringJobById")]
        public IActionResult Recurring(string id)
        {
            try
            {
                // This action shares the Recurring name with the listing, and only the {id}
                // segment in the route separates them.
                var job = _service.GetRecurringById(id);
                if (job == null)
                    return NotFound($"Recurring Job '{id}' was not found.");
                return Ok(ModelFactory.Create(job));
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get recurring job '{id}'.", ex);
            }
        }

        /// <summary>
        /// Removes a recurring job.
        /// </summary>
        /// <param name="id">The job id.</param>
        /// <returns>The <see cref="ActionResult"/>.</returns>
        /// <response code="200">Returned when the job is successfully removed</response>
        /// <response code="500">Returned if there was a server error removing the job</response>
        [HttpDelete("[controller]/recurring/{id}", Name = "DeleteRecurringJobById")]
        public IActionResult DeleteRecurring(string id)
        {
            try
            {
                // RemoveIfExists makes removal idempotent: an unknown id still returns 200, so
                // callers cannot tell a removal from an absent job.
                _recurringManager.RemoveIfExists(id);
                return Ok();
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to delete recurring job '{id}'.", ex);
            }
        }

        /// <summary>
        /// Executes a recurring job.
        /// </summary>
        /// <param name="id">The job id.</param>
        /// <returns>The <see cref="ActionResult"/>.</returns>
        /// <response code="200">Returned when the job is successfully triggered</response>
        /// <response code="500">Returned if there was a server error executing the job</response>
        [HttpPost("[controller]/recurring/{id}/execute", Name = "RunRecuringJob")]
        public IActionResult ExecuteRecurring(string id)
        {
            try
            {
                // There is no 404 path here. Any id for which Trigger does not throw gets 200.
                _recurringManager.Trigger(id);
                return Ok();
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to execute recurring job '{id}'.", ex);
            }
        }

        /// <summary>
        /// Gets all retry jobs.
        /// </summary>
        /// <param name="page">The page - defaults to 1.</param>
        /// <param name="perPage">The perPage - defaults to 100.</param>
        /// <returns>The <see cref="ActionResult"/>.</returns>
        /// <response code="200">Returned when the jobs are successfully retrieved</response>
        /// <response code="500">Returned if there was a server error retrieving the jobs</response>
        [HttpGet("[controller]/retries", Name = "RetryJobs")]
        public IActionResult Retries(int page = 1, int perPage = 100)
        {
            try
            {
                var total = _service.GetTotalRetryCount();
                var jobs = _service.GetRetry(GetFrom(page, perPage), perPage);
                return Ok(ModelFactory.Create(jobs, page, perPage, total));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get retry jobs.", ex);
            }
        }

        /// <summary>
        /// Gets all fetched jobs.
        /// </summary>
        /// <param name="queue">The queue name.</param>
        /// <param name="page">The page - defaults to 1.</param>
        /// <param name="perPage">The perPage - defaults to 100.</param>
        /// <returns>The <see cref="ActionResult"/>.</returns>
        /// <response code="200">Returned when the jobs are successfully retrieved</response>
        /// <response code="500">Returned if there was a server error retrieving the jobs</response>
        [HttpGet("queues/{queue}/[controller]/fetched", Name = "FetchedJobs")]
        public IActionResult Fetched(string queue, int page = 1, int perPage = 100)
        {
            try
            {
                // Counts and pages are per queue. The queue name is not checked here and goes
                // straight to the service.
                var total = _service.GetTotalFetchedCount(queue);
                var jobs = _service.GetFetched(queue, GetFrom(page, perPage), perPage);
                // The queue-scoped factory overloads also take the queue name.
                return Ok(ModelFactory.Create(jobs, queue, page, perPage, total));
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get fetched jobs for queue '{queue}'.", ex);
            }
        }

        /// <summary>
        /// Gets all enqueued jobs.
        /// </summary>
        /// <param name="queue">The queue name.</param>
        /// <param name="page">The page - defaults to 1.</param>
        /// <param name="perPage">The perPage - defaults to 100.</param>
        /// <returns>The <see cref="ActionResult"/>.</returns>
        /// <response code="200">Returned when the jobs are successfully retrieved</response>
        /// <response code="500">Returned if there was a server error retrieving the jobs</response>
        [HttpGet("queues/{queue}/[controller]/enqueued", Name = "EnqueuedJobs")]
        public IActionResult Enqueued(string queue, int page = 1, int perPage = 100)
        {
            try
            {
                var total = _service.GetTotalEnqueuedCount(queue);
                var jobs = _service.GetEnqueued(queue, GetFrom(page, perPage), perPage);
                return Ok(ModelFactory.Create(jobs, queue, page, perPage, total));
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get enqueued jobs for queue '{queue}'.", ex);
            }
        }

        /// <summary>
        /// Converts a 1-based page into a zero-based offset. Example: page 1 gives 0; page 3 with
        /// perPage 100 gives (3 - 1) * 100 = 200.
        /// </summary>
        protected int GetFrom(int page, int perPage)
        {
            return (page - 1) * perPage;
        }
        /// <summary>
        /// Gets the ModelFactory.
        /// </summary>
        protected virtual IModelFactory ModelFactory => _modelFactory ?? (_modelFactory = new ModelFactory(Url));

        /// <summary>
        /// Gets the logger.
        /// </summary>
        protected override ILogger Logger { get; }
    }
}
