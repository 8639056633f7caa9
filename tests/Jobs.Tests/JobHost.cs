/*
 * Defines two minimal jobs, one recurring and one run at startup, and a web host on the test
 * server that registers them with Hangfire on PostgreSQL, the console extension and the monitoring
 * API controllers. InitializeAsync drops the monitoring schema, then builds and starts the app.
 * Only once the host has started does it create the recurring jobs from configuration and
 * initialise the startup jobs. WaitForAsync polls the monitoring service until a job's latest
 * state matches the one asked for.
 */
using Extensions.EntityFramework.Configuration;
using Extensions.Hangfire;
using Hangfire;
using Hangfire.Console;
using Hangfire.Monitoring.Api.Configuration;
using Hangfire.Monitoring.Api.Extensions;
using Hangfire.Monitoring.Api.Models;
using Hangfire.Monitoring.Api.Services;
using Hangfire.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Jobs.Tests;

public class ReportJob : IRecurringJob
{
    public string Name => "Report";

    public Task ExecuteAsync(PerformContext context)
    {
        // JobTests expects these two lines in the processing history, in this order.
        context.WriteLine("Report started.");
        context.WriteLine("Report done.");
        return Task.CompletedTask;
    }
}

public class WarmUpJob : IStartupJob
{
    /// <summary>
    /// Static so a test can read it without the instance that ran. It is incremented with
    /// Interlocked because job code runs on worker threads.
    /// </summary>
    public static int Runs;

    public string Name => "WarmUp";
    public bool Enabled => true;

    public Task ExecuteAsync(PerformContext context)
    {
        Interlocked.Increment(ref Runs);
        context.WriteLine("Warmed up.");
        return Task.CompletedTask;
    }
}

/// <summary>
/// A host that does what a host of the library does: Hangfire on PostgreSQL with the console, the
/// jobs and their settings, the monitoring API, and the jobs initialised once the host has started.
/// </summary>
public sealed class JobHost : IAsyncLifetime
{
    public static readonly string ConnectionString =
        Environment.GetEnvironmentVariable("MIDENO_TEST_DB")
        ?? "Host=localhost;Port=5432;Database=mideno_tests;Username=mideno;Password=mideno";

    public WebApplication App { get; private set; }

    public async Task InitializeAsync()
    {
        // CASCADE removes everything a previous run left in the schema, so the check for a single
        // recurring job sees only Report; the name matches the schema passed to
        // ConfigureConnection.
        await using (var context = new DbContext(new DbContextOptionsBuilder().UseNpgsql(ConnectionString).Options))
            await context.Database.ExecuteSqlRawAsync("DROP SCHEMA IF EXISTS jobs_monitoring CASCADE");

        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string>
        {
            ["ConnectionStrings:DefaultConnection"] = ConnectionString,
            ["Jobs:Report:Schedule"] = "0 3 * * *",
            ["Jobs:Report:TimeZone"] = "utc",
        });
        var services = builder.Services;
        services.AddConnectionStrings(builder.Configuration);
        services.Configure<JobServiceOptions>(builder.Configuration.GetSection("Jobs"));
        services.AddHangfire((provider, config) => config.ConfigureConnection(provider, "DefaultConnection", "jobs_monitoring").UseConsole());
        // A one-second poll keeps scheduled work from waiting out a longer interval during tests.
        services.AddHangfireServer(options => options.SchedulePollingInterval = TimeSpan.FromSeconds(1));
        services.AddJob<ReportJob>();
        services.AddJob<WarmUpJob>();
        services.AddMvc().AddNewtonsoftJson().AddHalJsonFormatters().ConfigureHangfireApi();

        App = builder.Build();
        App.MapControllers();
        // ApplicationStarted fires after the hosted services, the Hangfire server among them, have
        // started. The callback makes its own scope because it runs outside any request.
        App.Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStarted.Register(() =>
        {
            using var scope = App.Services.CreateScope();
            var jobService = scope.ServiceProvider.GetRequiredService<IJobService>();
            jobService.InitializeRecurringJobs();
            jobService.InitializeStartupJobs();
        });
        await App.StartAsync();
    }

    public async Task DisposeAsync() => await App.DisposeAsync();

    public IMonitoringService Monitoring(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<IMonitoringService>();

    /// <summary>
    /// Waits until the job reaches the state.
    /// </summary>
    public async Task<JobDetails> WaitForAsync(string id, string state)
    {
        // Checks every 200 ms for up to 30 seconds, treating the first history entry as the
        // current state; a job not found yet is simply polled again.
        for (var deadline = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < deadline; await Task.Delay(200))
        {
            using var scope = App.Services.CreateScope();
            var job = Monitoring(scope).FindById(id);
            if (job?.History.FirstOrDefault()?.StateName == state)
                return job;
        }

        throw new TimeoutException($"Job {id} did not reach {state}.");
    }
}
