/*
 * Checks on the shared host that the job queued at start succeeds and that Hangfire's
 * job-monitoring paths are not served at the site root. The check polls the monitoring API for up
 * to 60 × 500 ms, which is 30 seconds.
 */
using System.Net;
using Hangfire;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AuthenticationServer.Tests;

[Collection("AuthenticationServer")]
public class StartupTests(AuthenticationServerHost host)
{
    [Fact]
    public async Task TheStartupJobRunsAndJobMonitoringIsNotServed()
    {
        // The LDAP credentials are encrypted again by a job that the start queues.
        var monitoring = host.Services.GetRequiredService<JobStorage>().GetMonitoringApi();
        // Looks only at the first 50 succeeded jobs and matches them on the job's type.
        bool Ran() => monitoring.SucceededJobs(0, 50).Any(x => x.Value.Job?.Type == typeof(Identity.Jobs.EncryptExpiredLdapCredentialsOnStartup));
        for (var i = 0; i < 60 && !Ran(); i++)
            await Task.Delay(500);
        Assert.True(Ran());

        using var client = new HttpClient { BaseAddress = new Uri(AuthenticationServerHost.Url) };
        foreach (var path in new[] { "/servers", "/queues", "/jobs/succeeded" })
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(path)).StatusCode);
    }
}
