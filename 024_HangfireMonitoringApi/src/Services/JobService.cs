/*
 * Registers, triggers and schedules Hangfire background jobs built from the injected IJob
 * implementations, and passes id lookups to the monitoring service. At startup,
 * InitializeRecurringJobs pushes each enabled recurring job's cron schedule and time zone to the
 * recurring-job manager, and InitializeStartupJobs enqueues each enabled startup job. The
 * EnqueueAsync and ScheduleAsync overloads all end in the background client. They take either a
 * caller's expression or one built to call ExecuteAsync with a null PerformContext, and they parse
 * the returned string id into an int. Triggering by name reuses a stored recurring definition when
 * one exists, so the run keeps that entry's queue and recurring-job link.
 */
using Hangfire.Client;
using Hangfire.Common;
using Hangfire.Console;
using Hangfire.Monitoring.Api.Configuration;
using Hangfire.Monitoring.Api.Models;
using Hangfire.Server;
using Hangfire.States;
using Hangfire.Storage;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Core.Exceptions;
using Extensions;

namespace Hangfire.Monitoring.Api.Services
{
    public class JobService : IJobService
    {
        /// <summary>
        /// Materialized once, so the repeated type and name scans below walk a fixed list; an
        /// incoming IList is used directly rather than copied.
        /// </summary>
        private readonly IList<IJob> _jobs;
        /// <summary>
        /// Per-job settings looked up by job name; read from an options snapshot when the service
        /// is constructed.
        /// </summary>
        private readonly JobServiceOptions _options;
        private readonly IRecurringJobManager _recurringManager;
        private readonly IBackgroundJobClient _backgroundManager;
        /// <summary>
        /// Used only when re-enqueuing a stored recurring definition, where a CreateContext
        /// carrying extra job parameters is needed.
        /// </summary>
        private readonly IBackgroundJobFactory _factory;
        private readonly IMonitoringService _monitoringService;
        private readonly JobStorage _jobStorage;
        private readonly ILogger<JobService> _logger;

        public JobService(IEnumerable<IJob> jobs
            , IOptionsSnapshot<JobServiceOptions> optionsAccessor
            , IRecurringJobManager recurringManager
            , IBackgroundJobClient backgroundManager
            , IBackgroundJobFactory factory
            , IMonitoringService monitoringService
            , JobStorage jobStorage
            , ILogger<JobService> logger)
        {
            // A null jobs sequence makes ToList throw, because the cast yields null.
            _jobs = jobs as IList<IJob> ?? jobs.ToList();
            _options = optionsAccessor?.Value ?? throw new ArgumentNullException(nameof(optionsAccessor));
            _recurringManager = recurringManager ?? throw new ArgumentNullException(nameof(recurringManager));
            _backgroundManager = backgroundManager ?? throw new ArgumentNullException(nameof(backgroundManager));
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
            _monitoringService = monitoringService ?? throw new ArgumentNullException(nameof(monitoringService));
            _jobStorage = jobStorage ?? throw new ArgumentNullException(nameof(jobStorage));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void InitializeRecurringJobs()
        {
            foreach (var job in _jobs.OfType<IRecurringJob>())
            {
                // Jobs with no options entry under their Name, or with Enabled false, are skipped;
                // nothing is removed from storage here.
                if (!_options.TryGetValue(job.Name, out var options) || !options.Enabled)
                {
                    continue;
                }
                var timeZone = GetTimeZone(options.TimeZone);
                // Keyed by job.Name, so each startup overwrites the same recurring entry. The Job
                // targets the concrete type's IJob.ExecuteAsync, and the one-element array passes
                // null for its single argument.
                _recurringManager.AddOrUpdate(job.Name, new Job(job.GetType(), typeof(IJob).GetMethod(nameof(IJob.ExecuteAsync)), new object[1]), options.Schedule, timeZone);
                _logger.LogDebug($"Updated job '{job.Name}' schedule to '{options.Schedule}' and time zone to '{timeZone.StandardName}'.");
            }
        }

        public void InitializeStartupJobs()
        {
            foreach (var job in _jobs.OfType<IStartupJob>())
            {
                // Disabled startup jobs are never enqueued.
                if (!job.Enabled)
                {
                    continue;
                }
                // Every call creates a new enqueued job with reason Startup, passing null as the
                // PerformContext.
                _backgroundManager.Create(() => job.ExecuteAsync(null), new EnqueuedState { Reason = $"Startup" });
            }
        }

        public Task<int> EnqueueAsync<T>(Expression<Func<T, Task>> methodCall)
        {
            if (methodCall == null)
            {
                throw new ArgumentNullException(nameof(methodCall));
            }
            // Hangfire returns the id as a string. For example, "42" becomes 42, while a
            // non-numeric id from storage makes int.Parse throw FormatException.
            return Task.FromResult(int.Parse(_backgroundManager.Create(methodCall, new EnqueuedState()), CultureInfo.InvariantCulture));
        }

        public Task<int> EnqueueAsync<T>()
            where T : IJob
        {
            // Builds job => job.ExecuteAsync((PerformContext)null) for T. It selects the
            // PerformContext overload explicitly and types the null constant so the call binds to
            // it.
            var job = Expression.Parameter(typeof(T), "job");
            return EnqueueAsync<T>(
                Expression.Lambda<Func<T, Task>>(
                    Expression.Call(
                        job
                        , typeof(IJob).GetMethod(nameof(IJob.ExecuteAsync), new[] { typeof(PerformContext) })
                        , Expression.Constant(null, typeof(PerformContext))
                    )
                    , job
                )
            );
        }

        public Task<int> EnqueueAsync(string jobName)
        {
            // Logged before validation, so even a null or empty name is traced.
            _logger.LogTrace($"Enqueueing job '{jobName}'.");
            // An empty name is also rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(jobName))
            {
                throw new ArgumentNullException(nameof(jobName));
            }
            // Case-insensitive, and the first match wins. For example, "cleanup" finds a job named
            // "Cleanup".
            var foundJob = _jobs.FirstOrDefault(x => x.Name.Equals(jobName, StringComparison.OrdinalIgnoreCase));
            if (foundJob == null)
            {
                _logger.LogTrace($"Job '{jobName}' was not found.");
                throw new NotFoundException($"Job '{jobName}' was not found.");
            }

            if (foundJob is IRecurringJob)
            {
                _logger.LogTrace($"Job '{jobName}' is a recurring job.");
                using (var connection = _jobStorage.GetConnection())
                {
                    // A null result means no recurring entry is stored under this key.
                    var recurringJob = connection.GetAllEntriesFromHash($"recurring-job:{jobName}");
                    if (recurringJob == null)
                    {
                        // Control falls out of this block to the plain enqueue at the end of the
                        // method.
                        _logger.LogDebug($"Job '{jobName}' is recurring but not found in the hash.  Job must be added at startup. Attempting to start as normal job.");
                    }
                    else
                    {
                        // Rebuilds the registered Job from the serialized InvocationData in the
                        // "Job" field, so the triggered run uses the stored definition.
                        var job = SerializationHelper.Deserialize<InvocationData>(recurringJob["Job"]).DeserializeJob();
                        var enqueuedState = new EnqueuedState { Reason = $"Triggered using job service" };
                        // The stored queue is kept when present; otherwise EnqueuedState keeps its
                        // default queue.
                        if (recurringJob.ContainsKey("Queue"))
                        {
                            enqueuedState.Queue = recurringJob["Queue"];
                        }
                        var context = new CreateContext(_jobStorage, connection, job, enqueuedState);
                        // The RecurringJobId parameter ties the new background job to the
                        // recurring entry it came from.
                        context.Parameters["RecurringJobId"] = jobName;
                        var backgroundJob = _factory.Create(context);
                        if (backgroundJob != null)
                        {
                            _logger.LogTrace($"Job '{jobName}' was enqueued with id '{backgroundJob.Id}'.");
                            return Task.FromResult(int.Parse(backgroundJob.Id, CultureInfo.InvariantCulture));
                        }
                        // A null from the factory surfaces as a plain Exception.
                        throw new Exception($"Unable to enqueue job '{jobName}' for unknown reason.");
                    }
                }
            }
            // Non-recurring jobs, and recurring ones with no stored entry, are enqueued with
            // reason Triggered.
            return Task.FromResult(int.Parse(_backgroundManager.Create(() => foundJob.ExecuteAsync(null), new EnqueuedState { Reason = $"Triggered" }), CultureInfo.InvariantCulture));
        }

        public Task<int> ScheduleAsync<T>(TimeSpan timeSpan, string reason = null)
            where T : IJob
        {
            // Same expression as the parameterless EnqueueAsync, delayed by timeSpan.
            var job = Expression.Parameter(typeof(T), "job");
            return ScheduleAsync<T>(
                Expression.Lambda<Func<T, Task>>(
                    Expression.Call(
                        job
                        , typeof(IJob).GetMethod(nameof(IJob.ExecuteAsync), new[] { typeof(PerformContext) })
                        , Expression.Constant(null, typeof(PerformContext))
                    )
                    , job
                )
                , timeSpan,
                reason
            );
        }

        public Task<int> ScheduleAsync<T>(DateTime enqueueAt, string reason = null)
            where T : IJob
        {
            // Same expression again, scheduled for the absolute time enqueueAt.
            var job = Expression.Parameter(typeof(T), "job");
            return ScheduleAsync<T>(
                Expression.Lambda<Func<T, Task>>(
                    Expression.Call(
                            job
                            , typeof(IJob).GetMethod(nameof(IJob.ExecuteAsync), new[] { typeof(PerformContext) })
                            , Expression.Constant(null, typeof(PerformContext))
                        )
                        , job
                ),
                enqueueAt,
                reason
            );
        }

        public Task<int> ScheduleAsync<T>(Expression<Func<T, Task>> methodCall, TimeSpan timeSpan, string reason = null)
        {
            if (methodCall == null)
            {
                throw new ArgumentNullException(nameof(methodCall));
            }
            // ScheduledState turns the delay into a due time from now; for example, a ten-minute
            // TimeSpan makes the job due ten minutes after this call.
            return Task.FromResult(int.Parse(_backgroundManager.Create(methodCall, new ScheduledState(timeSpan) { Reason = reason }), CultureInfo.InvariantCulture));
        }

        public Task<int> ScheduleAsync<T>(Expression<Func<T, Task>> methodCall, DateTime enqueueAt, string reason = null)
        {
            if (methodCall == null)
            {
                throw new ArgumentNullException(nameof(methodCall));
            }
            return Task.FromResult(int.Parse(_backgroundManager.Create(methodCall, new ScheduledState(enqueueAt) { Reason = reason }), CultureInfo.InvariantCulture));
        }

        public Task DeleteAsync(int jobId)
        {
            // The int id is turned back into Hangfire's string form; the bool from Delete is not
            // passed back to the caller.
            _backgroundManager.Delete(jobId.ToString());
            return Task.FromResult(0);
        }

        public Task<JobDetails> FindByIdAsync(int id)
        {
            // Passes the id as a string and returns whatever the monitoring service finds.
            return Task.FromResult(_monitoringService.FindById(id.ToString()));
        }

        /// <summary>
        /// Maps a configured zone name to a TimeZoneInfo, accepting "local" and "utc" in any casing
        /// before trying a system zone id.
        /// </summary>
        private TimeZoneInfo GetTimeZone(string timeZone)
        {
            if (timeZone.Equals("local", StringComparison.OrdinalIgnoreCase))
            {
                return TimeZoneInfo.Local;
            }
            if (timeZone.Equals("utc", StringComparison.OrdinalIgnoreCase))
            {
                return TimeZoneInfo.Utc;
            }
            try
            {
                // For example, "UTC" never reaches this call, while "Europe/Berlin" is looked up
                // in the system zone list.
                return TimeZoneInfo.FindSystemTimeZoneById(timeZone);
            }
            catch (Exception ex)
            {
                // Any lookup failure is logged and replaced by the local zone, so an unknown id
                // does not stop the recurring-job loop.
                _logger.LogError(ex, $"Time zone '{timeZone}' was not found.  Using local time zone.");
                return TimeZoneInfo.Local;
            }
        }
    }
}
