using System.Threading;
using System.Threading.Tasks;
using Hangfire.Monitoring.Api.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace AuthenticationServer.Services
{
    /// <summary>
    /// Hands the registered jobs to Hangfire when the server starts: startup jobs are queued,
    /// recurring ones scheduled.
    /// </summary>
    public class StartupJobsService(IServiceScopeFactory scopes) : IHostedService
    {
        public Task StartAsync(CancellationToken cancellationToken)
        {
            using var scope = scopes.CreateScope();
            var jobs = scope.ServiceProvider.GetRequiredService<IJobService>();
            jobs.InitializeRecurringJobs();
            jobs.InitializeStartupJobs();
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
