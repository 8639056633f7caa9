/*
 * Runs two jobs through Hangfire on PostgreSQL storage set up by ConfigureConnection, one method
 * marked Retention and one not, and checks that once both succeed only the unmarked job has an
 * expiry time. The provider supplies the named connection, the client enqueues both jobs, and a
 * short-lived server processes them while the test polls the monitoring API.
 */
using Extensions.EntityFramework.Configuration;
using Extensions.Hangfire;
using Extensions.Hangfire.Filters;
using Hangfire;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Foundation.Tests;

public class RetainedJob
{
    [Retention]
    public void Keep() { }

    public void Expire() { }
}

public class HangfireTests
{
    [Fact]
    public async Task RetainedJobIsKeptPastExpiry()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["ConnectionStrings:DefaultConnection"] = Database.ConnectionString,
        }).Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddConnectionStrings(configuration);
        await using var provider = services.BuildServiceProvider();

        // This configures the process-wide GlobalConfiguration, and JobStorage.Current is read
        // right after so the jobs use the storage just set; the last argument is passed as it
        // stands.
        GlobalConfiguration.Configuration.ConfigureConnection(provider, "DefaultConnection", "jobs_retention");
        var storage = JobStorage.Current;
        var client = new BackgroundJobClient(storage);
        var kept = client.Enqueue<RetainedJob>(x => x.Keep());
        var expiring = client.Enqueue<RetainedJob>(x => x.Expire());

        using (new BackgroundJobServer(new BackgroundJobServerOptions { SchedulePollingInterval = TimeSpan.FromSeconds(1) }, storage))
        {
            var monitor = storage.GetMonitoringApi();
            var deadline = DateTime.UtcNow.AddSeconds(30);
            // Polls every 200 ms until both jobs report Succeeded, failing the test after 30
            // seconds.
            while (new[] { kept, expiring }.Any(id => monitor.JobDetails(id).History.FirstOrDefault()?.StateName != "Succeeded"))
            {
                Assert.True(DateTime.UtcNow < deadline, "The jobs did not run.");
                await Task.Delay(200);
            }

            // Succeeded Hangfire jobs normally get an expiry, so a null ExpireAt shows the
            // Retention attribute took effect.
            Assert.Null(monitor.JobDetails(kept).ExpireAt);
            Assert.NotNull(monitor.JobDetails(expiring).ExpireAt);
        }
    }
}
