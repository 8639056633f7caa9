/*
 * Walks the shared endpoints of /api through the running server by chaining answers: ids found by
 * a search, or through a host's VMs, feed the requests after them, so each assertion rests on the
 * data the fixture seeds. Endpoints that take a time range get the last seven days as Unix
 * milliseconds.
 */
using System.Net;
using Xunit;

namespace ApiServer.Tests;

/// <summary>
/// The jobs of /api, through the running API server.
/// </summary>
[Collection("ApiServer")]
public class SharedApiTests(ApiServerHost host)
{
    /// <summary>
    /// Built once, when the class is first used, so every test in it shares the same seven-day
    /// window ending at that moment.
    /// </summary>
    private static readonly string Week = $"startTime={DateTimeOffset.UtcNow.AddDays(-7).ToUnixTimeMilliseconds()}&endTime={DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}";

    [Fact]
    public async Task SystemsTheirVmsHostsPropertiesSettingsAndWorkloads()
    {
        // Assert.Single both checks that searching for db matches exactly one system and returns
        // it, so its id can be used below.
        var db01 = (string)Assert.Single(await host.GetJsonAsync("/api/Systems?searchQuery=db"))["id"];
        Assert.Equal("db01", (string)(await host.GetJsonAsync($"/api/Systems/{db01}"))["name"]);
        var esx01 = await host.SystemIdAsync("esx01");
        // The host must have exactly one VM in the window, and that VM must name the host as its
        // only host, which checks the relation in both directions.
        var web01 = (string)Assert.Single(await host.GetJsonAsync($"/api/Systems/{esx01}/vms?{Week}"))["id"];
        Assert.Equal(esx01, (string)Assert.Single(await host.GetJsonAsync($"/api/Systems/{web01}/hosts?{Week}"))["id"]);
        // The pattern "is var p" always matches, so it only names the answer in order to take its
        // properties array.
        Assert.Contains(await host.GetJsonAsync($"/api/Systems/{db01}/Properties?{Week}") is var p ? p["properties"] : null, x => (string)x["name"] == "CPU Count");
        Assert.Equal(4, (int)(await host.GetJsonAsync($"/api/Systems/{web01}/VmSettings?{Week}"))["vcpus"]);
        // Assert.Equal on sequences compares order as well, so the workload sets and workloads
        // must come back in exactly this order.
        Assert.Equal(["Business", "Default"], (await host.GetJsonAsync($"/api/Systems/{db01}/WorkloadSets?{Week}")).Select(x => (string)x["name"]));
        Assert.Equal(["Orders", "Billing"], (await host.GetJsonAsync($"/api/Systems/{db01}/WorkloadSets/Business/Workloads?{Week}")).Select(x => (string)x["name"]));
    }

    [Fact]
    public async Task GroupsDataSourcesLicenceAndServices()
    {
        Assert.Equal(["Web"], (await host.GetJsonAsync("/api/Groups/Production")).Select(x => (string)x["name"]));
        Assert.Contains(await host.GetJsonAsync("/api/DataSources"), x => (string)x["name"] == "vcenter");
        var status = await host.GetJsonAsync("/api/DataSources/vcenter/Status");
        Assert.Equal("Connected", (string)status["status"]);
        Assert.Equal(["engine-a", "engine-b"], status["hostStatuses"].Select(x => (string)x["host"]));
        // Refresh is posted and its answer is not inspected.
        await host.GetJsonAsync("/api/DataSources/vcenter/Refresh", HttpMethod.Post);
        Assert.Equal(50, (int)(await host.GetJsonAsync("/api/License"))["limitCount"]);
        // The licence server refuses every key, and the API says so.
        Assert.Equal(HttpStatusCode.BadRequest, await host.StatusAsync(HttpMethod.Put, "/api/License", new StringContent("""{"licenseKey":"AAAA-BBBB"}""", System.Text.Encoding.UTF8, "application/json")));
        Assert.Equal(["Analytic"], (await host.GetJsonAsync("/api/Services")).Select(x => (string)x["name"]));
        await host.GetJsonAsync("/api/Services/Analytic/Sync", HttpMethod.Post);
    }
}
