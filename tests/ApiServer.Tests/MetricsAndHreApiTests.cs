/*
 * Drives the metrics endpoints and the health, efficiency, chargeback and reclamation endpoints of
 * the shared running server with full-access requests. It checks their answers against the systems
 * and groups that seeding and the startup jobs put in place, such as db01, Production and Web. The
 * metrics test reads groups, series over a relative window (back) and an absolute one
 * (startTime/endTime), top, bottom and single resources, and availability. The other test also
 * changes a pricing row, then adds and removes an instance price, so it leaves changed state in
 * the shared database.
 */
using System.Net;
using Xunit;

namespace ApiServer.Tests;

/// <summary>
/// The jobs of /api/metrics and /api/hre, through the running API server.
/// </summary>
[Collection("ApiServer")]
public class MetricsAndHreApiTests(ApiServerHost host)
{
    [Fact]
    public async Task MetricsOfASystem()
    {
        // The id is looked up by name, so the test does not depend on generated ids.
        var db01 = await host.SystemIdAsync("db01");
        var metrics = $"/api/metrics/Systems/{db01}/Groups";
        Assert.Contains(await host.GetJsonAsync(metrics), x => (string)x["name"] == "CPU");
        Assert.Contains("Usage", (await host.GetJsonAsync($"{metrics}/CPU/Metrics")).ToString());
        Assert.NotNull(await host.GetJsonAsync($"{metrics}/CPU/Metrics/Usage?back=24&intervalSize=3600"));
        // An absolute window in Unix milliseconds, from 24 hours ago up to now, used instead of
        // back.
        var day = $"startTime={DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeMilliseconds()}&endTime={DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}";
        Assert.NotNull(await host.GetJsonAsync($"{metrics}/Memory/Metrics/Used?{day}&intervalSize=300"));
        Assert.NotNull(await host.GetJsonAsync($"{metrics}/Disk/Metrics/Busy/TopN/1?back=24&intervalSize=3600"));
        Assert.NotNull(await host.GetJsonAsync($"{metrics}/Disk/Metrics/Busy/BottomN/1?back=24&intervalSize=3600"));
        Assert.NotNull(await host.GetJsonAsync($"{metrics}/Disk/Metrics/Busy/Resources?back=24&intervalSize=3600"));
        Assert.NotNull(await host.GetJsonAsync($"{metrics}/Disk/Metrics/Busy/Resources/sda?back=24&intervalSize=3600"));
        Assert.NotNull(await host.GetJsonAsync($"{metrics}/CPU/Availability"));
        // An interval size that the data sources do not offer is refused.
        Assert.Equal(HttpStatusCode.BadRequest, await host.StatusAsync(HttpMethod.Get, $"{metrics}/CPU/Metrics/Usage?back=24&intervalSize=7"));
        Assert.Contains(await host.GetJsonAsync($"/api/metrics/Systems/{db01}/Availability"), x => (string)x["group"] == "CPU");
        Assert.NotEmpty(await host.GetJsonAsync($"/api/metrics/Systems/{db01}/HighResolutionCalendar"));
    }

    [Fact]
    public async Task HealthEfficiencyPricingChargebackAndReclamation()
    {
        Assert.Contains(await host.GetJsonAsync("/api/hre/Health/Groups"), x => (string)x["name"] == "Production");
        Assert.Contains(await host.GetJsonAsync("/api/hre/Thresholds"), x => (string)x["type"] == "CPU");
        // This is an exact decimal comparison, so it breaks whenever the data behind the
        // Production group changes.
        Assert.Equal(0.36m, (decimal)(await host.GetJsonAsync("/api/hre/Efficiency/Groups")).Single(x => (string)x["name"] == "Production")["hourlySavings"]);
        var physical = (await host.GetJsonAsync("/api/hre/Efficiency/Default/Pricing")).Single(x => (string)x["customProviderType"] == "Physical");
        // The Physical row is edited in place and sent back whole with PUT. The reply is the full
        // pricing list, and the Physical row is read from it again.
        physical["pricePerCPU"] = 0.05m;
        Assert.Equal(0.05m, (decimal)(await host.GetJsonAsync("/api/hre/Efficiency/Default/Pricing", HttpMethod.Put, physical)).Single(x => (string)x["customProviderType"] == "Physical")["pricePerCPU"]);
        // Assert.Equal on sequences compares element by element, so the summary must list
        // Operations before Finance.
        Assert.Equal(["Operations", "Finance"], (await host.GetJsonAsync("/api/hre/ChargeBack/Summary/2")).Select(x => (string)x["costCenter"]));
        Assert.Equal(5, (int)(await host.GetJsonAsync("/api/hre/Reclamation/Totals"))["total"]);
        Assert.Contains(await host.GetJsonAsync("/api/hre/Reclamation/Groups"), x => (string)x["group"] == "Web");
        Assert.Equal(["db01"], (await host.GetJsonAsync("/api/hre/Health/Groups/Production/Systems?typeFilter=Unhealthy")).Select(x => (string)x["name"]));
        Assert.Contains(await host.GetJsonAsync("/api/hre/Health/Groups/Production/Systems"), x => (string)x["name"] == "esx01");
        // The systems of every group; a group with no rows counts none.
        Assert.Contains(await host.GetJsonAsync("/api/hre/Health/Systems"), x => (string)x["name"] == "app-vm01");
        // Only the HAL form of this answer carries a total field. Here it must be 0 for the Cloud
        // group.
        Assert.Equal(0, (int)(await host.GetJsonAsync("/api/hre/Reclamation/Groups/Cloud/Systems", accept: "application/hal+json"))["total"]);
        Assert.NotEmpty(await host.GetJsonAsync("/api/hre/Health/Groups/Production/Logs?time=0"));
        Assert.NotNull(await host.GetJsonAsync("/api/hre/Efficiency/Groups/Production/Systems"));
        Assert.Equal(["web01", "web02"], (await host.GetJsonAsync("/api/hre/ChargeBack/Groups/Web/Systems")).Select(x => (string)x["system"]));
        Assert.Equal("web02", (string)Assert.Single(await host.GetJsonAsync("/api/hre/Reclamation/Groups/Web/Systems"))["system"]);
        Assert.NotEmpty(await host.GetJsonAsync("/api/hre/Reclamation/Summary/1"));

        // An eight-character GUID suffix keeps the label from matching an entry that already
        // exists in the shared database.
        var label = "medium-" + Guid.NewGuid().ToString("N")[..8];
        var added = (await host.GetJsonAsync("/api/hre/Efficiency/Instance/Pricing", HttpMethod.Post,
            new { label, customProviderType = "Virtual", cpuNumber = 4, memoryNumber = 16, price = 0.2, available = true })).Single(x => (string)x["label"] == label);
        // The DELETE carries the added entry as its body. The reply is the remaining list, which
        // must no longer hold the label.
        Assert.DoesNotContain(await host.GetJsonAsync("/api/hre/Efficiency/Instance/Pricing", HttpMethod.Delete, added), x => (string)x["label"] == label);
        Assert.NotNull(await host.GetJsonAsync("/api/hre/Analytics", HttpMethod.Post, new { request = "get-groups", requestParams = new { from = "Performance Monitor" } }));
    }
}
