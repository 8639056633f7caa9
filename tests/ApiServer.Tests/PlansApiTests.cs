using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ApiServer.Tests;

/// <summary>
/// The jobs of /api/plans, through the running API server.
/// </summary>
[Collection("ApiServer")]
public class PlansApiTests(ApiServerHost host)
{
    [Fact]
    public async Task HardwareCataloguesProfilesAndSettings()
    {
        var cpu = await host.GetJsonAsync("/api/plans/Hardware/Cpu", HttpMethod.Post,
            new { name = "Test CPU " + Guid.NewGuid().ToString("N")[..8], totalCores = 8, threadsPerCore = 2, relativePerformance = 1.1, mHz = 2600, platform = "Linux", speedupFactors = new[] { 1.0, 1.2 } });
        var id = (long)cpu["id"];
        cpu["relativePerformance"] = 1.2;
        Assert.Equal(1.2m, (decimal)(await host.GetJsonAsync($"/api/plans/Hardware/Cpu/{id}", HttpMethod.Put, cpu))["relativePerformance"]);
        await host.GetJsonAsync($"/api/plans/Hardware/Cpu/{id}", HttpMethod.Delete);
        Assert.Equal(HttpStatusCode.NotFound, (await host.SendAsync(HttpMethod.Get, $"/api/plans/Hardware/Cpu/{id}", host.Token(ApiServerHost.FullAccess, ApiServerHost.AllPermissions))).StatusCode);
        Assert.Contains(await host.GetJsonAsync("/api/plans/Hardware/Disks"), x => (string)x["name"] == "Generic SSD");

        var db01 = await host.SystemIdAsync("db01");
        await host.GetJsonAsync($"/api/plans/Systems/{db01}/Profile/Assign", HttpMethod.Post);
        Assert.Equal("Generic Xeon 2.4", (string)(await host.GetJsonAsync($"/api/plans/Systems/{db01}/Profile"))["cpu"]["definition"]["name"]);
        Assert.Contains(await host.GetJsonAsync("/api/plans/SystemProfiles"), x => (string)x["name"] == "db01");
        Assert.Equal(10, (int)(await host.GetJsonAsync("/api/plans/Settings/Calibration"))["maxNumberOfIterations"]);
        Assert.NotEmpty(await host.GetJsonAsync("/api/plans/Intervals"));
    }

    [Fact]
    public async Task PlanIsCreatedValidatedSolvedAndItsResultsRead()
    {
        var db01 = await host.SystemIdAsync("db01");
        await host.GetJsonAsync($"/api/plans/Systems/{db01}/Profile/Assign", HttpMethod.Post);
        var plan = await host.GetJsonAsync("/api/plans/Plans", HttpMethod.Post, new
        {
            name = "Plan " + Guid.NewGuid().ToString("N"), description = "two years",
            steps = new { stepType = "Year", stepCount = 2, startYear = 2027 },
            solverSystems = new[] { new { id = db01, name = "db01", platform = "linux", type = "Physical", startTime = 1767225600000, endTime = 1767830400000,
                selectedWorkloadSet = "Business", workloads = Array.Empty<object>(), vmList = Array.Empty<object>() } },
            events = Array.Empty<object>(),
        });
        var planId = (int)plan["id"];
        Assert.Equal("two years", (string)(await host.GetJsonAsync($"/api/plans/Plans/{planId}"))["description"]);
        await host.GetJsonAsync($"/api/plans/Plans/{planId}/Validate");

        var jobId = (int)(await host.GetJsonAsync($"/api/plans/Plans/{planId}/Solve", HttpMethod.Post))["jobId"];
        JToken job = null;
        for (var i = 0; i < 60 && (string)job?["status"] is not ("Succeeded" or "Failed"); i++)
        {
            await Task.Delay(500);
            job = await host.GetJsonAsync($"/api/plans/Jobs/{jobId}");
        }
        Assert.Equal("Succeeded", (string)job["status"]);
        Assert.Contains(await host.GetJsonAsync($"/api/plans/Jobs/{jobId}/Systems"), x => (string)x["id"] == db01);
        Assert.NotNull(await host.GetJsonAsync($"/api/plans/Jobs/{jobId}/Systems/{db01}/Risk"));
        Assert.Contains("Orders", (await host.GetJsonAsync($"/api/plans/Jobs/{jobId}/Systems/{db01}/Workloads")).ToString());
        Assert.NotNull(await host.GetJsonAsync($"/api/plans/Jobs/{jobId}/Systems/{db01}/Groups"));

        await host.GetJsonAsync($"/api/plans/Plans/{planId}", HttpMethod.Delete);
        Assert.Equal(HttpStatusCode.NotFound, (await host.SendAsync(HttpMethod.Get, $"/api/plans/Plans/{planId}", host.Token(ApiServerHost.FullAccess, ApiServerHost.AllPermissions))).StatusCode);
        // A default time period asked without its earliest allowed time is invalid input.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendAsync(HttpMethod.Get, $"/api/plans/Systems/{db01}/DefaultTimePeriod",
            host.Token(ApiServerHost.FullAccess, ApiServerHost.AllPermissions))).StatusCode);
        var earliest = DateTimeOffset.UtcNow.AddDays(-30).ToUnixTimeMilliseconds();
        Assert.NotNull(await host.GetJsonAsync($"/api/plans/Systems/{db01}/DefaultTimePeriod?earliestAllowedTime={earliest}"));
    }
}
