using System.Threading.Tasks;
using Hangfire.Server;

namespace Hangfire.Monitoring.Api.Models
{
    /// <summary>
    /// Implementations registered through AddJob are resolved as IJob with a scoped lifetime.
    /// ExecuteAsync receives Hangfire's PerformContext for the run.
    /// </summary>
    public interface IJob
    {
        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        string Name { get; }
        /// <summary>
        /// Executes the service event
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        Task ExecuteAsync(PerformContext context);
    }

    /// <summary>
    /// Adds a read-only Enabled flag to IJob and nothing else.
    /// </summary>
    public interface IStartupJob : IJob
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        bool Enabled { get; }
    }

    /// <summary>
    /// A job that JobService schedules from its entry in the Jobs settings.
    /// </summary>
    public interface IRecurringJob : IJob
    {
    }
}
