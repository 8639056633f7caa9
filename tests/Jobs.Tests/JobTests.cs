/*
 * Exercises the Hangfire job layer through one JobHost shared by every test in the class:
 * IJobService, the monitoring service and the HAL monitoring API. The host registers a recurring
 * "Report" job from options and runs a startup WarmUpJob. Tests enqueue ReportJob instances and
 * call host.WaitForAsync until a job reaches a given state. The tests that change shared state,
 * the recurring job's schedule or the recurring job itself, restore it before they end, since the
 * fixture outlives each test.
 */
using System.Net;
using System.Net.Http.Headers;
using Hangfire;
using Hangfire.Monitoring.Api.Models;
using Hangfire.Monitoring.Api.Services;
using Hangfire.States;
using Hangfire.Storage;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jobs.Tests;

public class JobTests(JobHost host) : IClassFixture<JobHost>
{
    /// <summary>
    /// Resolved from the given scope on each call.
    /// </summary>
    private IJobService JobService(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<IJobService>();

    [Fact]
    public async Task JobServiceRegistersRunsSchedulesAndDeletes()
    {
        using var scope = host.App.Services.CreateScope();
        var storage = scope.ServiceProvider.GetRequiredService<JobStorage>();
        using (var connection = storage.GetConnection())
        {
            // Single requires exactly one recurring job, with the daily 03:00 cron "0 3 * * *" in
            // UTC.
            var report = connection.GetRecurringJobs().Single();
            Assert.Equal(("Report", "0 3 * * *", "UTC"), (report.Id, report.Cron, report.TimeZoneId));
        }

        // The startup job ran once, at start.
        for (var i = 0; i < 100 && WarmUpJob.Runs == 0; i++) await Task.Delay(200);
        Assert.Equal(1, WarmUpJob.Runs);

        // Enqueuing by recurring ID runs the Report job now. The job keeps that ID as a JSON
        // string property, hence the quoted value below.
        var triggered = await JobService(scope).EnqueueAsync("Report");
        var details = await host.WaitForAsync(triggered.ToString(), SucceededState.StateName);
        Assert.Equal("\"Report\"", details.Properties["RecurringJobId"]);

        var scheduled = await JobService(scope).ScheduleAsync<ReportJob>(TimeSpan.FromHours(1), "later");
        // History is newest first, so its first entry is Scheduled after scheduling and Deleted
        // after the delete.
        Assert.Equal(ScheduledState.StateName, (await JobService(scope).FindByIdAsync(scheduled)).History[0].StateName);
        await JobService(scope).DeleteAsync(scheduled);
        Assert.Equal(DeletedState.StateName, (await JobService(scope).FindByIdAsync(scheduled)).History[0].StateName);

        // An unknown recurring ID throws NotFoundException.
        await Assert.ThrowsAsync<Core.Exceptions.NotFoundException>(() => JobService(scope).EnqueueAsync("Unknown"));
    }

    [Fact]
    public async Task JobDetailsCarryTheConsoleLines()
    {
        using var scope = host.App.Services.CreateScope();
        var id = await JobService(scope).EnqueueAsync<ReportJob>();
        var details = await host.WaitForAsync(id.ToString(), SucceededState.StateName);

        var processing = Assert.IsType<ProcessingStateHistoryDto>(details.History.Single(x => x.StateName == ProcessingState.StateName));
        // The console lines the job writes are kept on its Processing state, in the order written.
        Assert.Equal(["Report started.", "Report done."], processing.ProcessingHistory.Select(x => x.Status));
        // An unknown job ID gives null rather than an exception.
        Assert.Null(host.Monitoring(scope).FindById("999999"));
    }

    [Fact]
    public void InvalidRecurringScheduleIsRefused()
    {
        using var scope = host.App.Services.CreateScope();
        // The test edits the "Report" entry of the snapshot's options in place.
        var options = scope.ServiceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptionsSnapshot<Hangfire.Monitoring.Api.Configuration.JobServiceOptions>>().Value;
        var report = options["Report"];
        var schedule = report.Schedule;
        report.Schedule = "every day";
        try
        {
            // InitializeRecurringJobs reads the invalid cron and throws an ArgumentException or a
            // subtype of it.
            Assert.ThrowsAny<ArgumentException>(() => JobService(scope).InitializeRecurringJobs());
        }
        finally
        {
            // Restored in finally so the options entry keeps its valid cron.
            report.Schedule = schedule;
        }
    }

    [Fact]
    public async Task MonitoringApi()
    {
        var client = host.App.GetTestClient();
        // Asks for HAL JSON, in which lists come under "_embedded".
        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/hal+json"));
        async Task<JObject> Get(string path)
        {
            var response = await client.GetAsync(path);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        using var scope = host.App.Services.CreateScope();
        var id = (await JobService(scope).EnqueueAsync<ReportJob>()).ToString();
        await host.WaitForAsync(id, SucceededState.StateName);

        var job = await Get($"/api/hangfire/jobs/{id}");
        Assert.Equal(id, (string)job["id"]);
        // History entries without statuses become an empty array, so SelectMany skips them.
        Assert.Contains("Report done.", job["history"].SelectMany(x => x["statuses"] ?? new JArray()).Select(x => (string)x["status"]));
        Assert.Contains(id, (await Get("/api/hangfire/jobs/succeeded?page=1&perPage=50"))["_embedded"]["jobs"].Select(x => (string)x["id"]));
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/hangfire/jobs/999999")).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"/api/hangfire/jobs/{id}/requeue", null)).StatusCode);
        // The requeued job runs again; waiting for it to succeed keeps the delete below from
        // racing the run.
        await host.WaitForAsync(id, SucceededState.StateName);
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/hangfire/jobs/{id}")).StatusCode);
        Assert.Contains(id, (await Get("/api/hangfire/jobs/deleted"))["_embedded"]["jobs"].Select(x => (string)x["id"]));

        Assert.Equal("0 3 * * *", (string)(await Get("/api/hangfire/jobs/recurring/Report"))["cron"]);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/hangfire/jobs/recurring/Report/execute", null)).StatusCode);
        Assert.Equal("default", (string)(await Get("/api/hangfire/queues"))["_embedded"]["queues"][0]["name"]);
        Assert.NotEmpty((await Get("/api/hangfire/servers"))["_embedded"]["servers"]);
        // By now at least one job has succeeded, so the counter is at least 1.
        Assert.True((long)(await Get("/api/hangfire/statistics"))["succeeded"] >= 1);

        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync("/api/hangfire/jobs/recurring/Report")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/api/hangfire/jobs/recurring/Report")).StatusCode);
        // Registers the recurring job again from options, because another test on this shared host
        // expects exactly one recurring job.
        JobService(scope).InitializeRecurringJobs();
    }
}
