/*
 * Declares the contract for setting up recurring and startup jobs, and for enqueuing, scheduling,
 * finding and deleting background jobs by job type, job name or method expression.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Hangfire.Monitoring.Api.Models;
using Hangfire.Server;

namespace Hangfire.Monitoring.Api.Services
{
    public interface IJobService
    {
        void InitializeRecurringJobs();
        void InitializeStartupJobs();

        /// <summary>
        /// Job ids here are ints, while IMonitoringService and the controllers use string ids.
        /// </summary>
        Task<int> EnqueueAsync<T>(Expression<Func<T, Task>> methodCall);
        Task<JobDetails> FindByIdAsync(int id);
        Task DeleteAsync(int jobId);

        Task<int> EnqueueAsync<T>() where T : IJob;
        Task<int> EnqueueAsync(string jobName);
        Task<int> ScheduleAsync<T>(TimeSpan timeSpan, string reason = null) where T : IJob;
        Task<int> ScheduleAsync<T>(DateTime enqueueAt, string reason = null) where T : IJob;

        Task<int> ScheduleAsync<T>(Expression<Func<T, Task>> methodCall, TimeSpan timeSpan, string reason = null);
        Task<int> ScheduleAsync<T>(Expression<Func<T, Task>> methodCall, DateTime enqueueAt, string reason = null);
    }
}
