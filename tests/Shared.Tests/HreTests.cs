/*
 * Checks the analytics engine's health, KPI, cost and pricing queries against a shared SharedHost.
 * Each test opens a scope through StartAsync, which synchronizes the host with that scope before
 * any query, and disposes it at the end. Replies are checked for paging, decoded health data and
 * ordering, and for NotFoundException on a group the engine does not know; one test also drives
 * the paged-result parser directly.
 */
using Hre.Models;
using Hre.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Shared.Services.Responses;
using Xunit;
using IHreConfigurationService = Hre.Services.IConfigurationService;

namespace Shared.Tests;

/// <summary>
/// Runs with the other "Engine" collection tests, never in parallel with them, over the host they
/// share.
/// </summary>
[Collection("Engine")]
public class HreTests(SharedHost host)
{
    /// <summary>
    /// The scope is synchronized before it is handed back, and the caller owns and disposes it.
    /// </summary>
    private async Task<IServiceScope> StartAsync()
    {
        var scope = host.Services.CreateScope();
        await host.SynchronizeAsync(scope);
        return scope;
    }

    [Fact]
    public async Task HealthOfSystemsIsDecodedAndPaged()
    {
        using var scope = await StartAsync();
        var hre = scope.ServiceProvider.GetRequiredService<IHreService>();

        // Page 1 of size 2 over three systems: Total 3, TotalPages ⌈3/2⌉ = 2, and two items on
        // this page.
        var page = await hre.GetSystemHealthForGroupAsync("Production", new Core.Paging.PagingConstraints(1, 2));
        Assert.Equal((3L, 2, 2), (page.Total, page.TotalPages, page.Count));
        var db01 = Assert.IsType<UnHealthyData>(page.Single(x => x.Name == "db01").Data);
        Assert.Equal([93.5m, 97.1m], db01.Values.Select(x => x.Value!.Value));
        var esx01 = Assert.IsType<AtRiskData>(page.Single(x => x.Name == "esx01").Data);
        // esx01 is at risk, and its month 2 value comes back as null rather than being dropped or
        // zeroed.
        Assert.Equal([(1, 81.5m), (2, (decimal?)null), (3, 88.2m)], esx01.Values.Select(x => (x.Month, x.Value)));

        // Filtering on Unhealthy leaves only db01.
        var unhealthy = await hre.GetSystemHealthForGroupAsync("Production", typeFilter: [HealthType.Unhealthy]);
        Assert.Equal(["db01"], unhealthy.Select(x => x.Name));
        // Page 2 with size 1 holds the single group Production, while Total still counts all three
        // groups.
        var groups = await hre.GetGroupHealthAsync(new Core.Paging.PagingConstraints(2, 1));
        Assert.Equal(("Production", 3L), (groups.Single().Name, groups.Total));

        await Assert.ThrowsAsync<Core.Exceptions.NotFoundException>(() => hre.GetSystemHealthForGroupAsync("Staging"));
        // The paging lives in the result's name; without one the reply cannot be read.
        var parser = new AnalyticServicePagedResultParser(NullLogger<AnalyticServicePagedResultParser>.Instance);
        // An empty name throws ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => parser.Parse("", 1, 10));
        // With no page size asked for, the one page holds every item received.
        var whole = parser.Parse("1:1:", 1, 0, 250);
        // Page size 0 with 250 items gives PageSize and Total both 250.
        Assert.Equal((250, 250), (whole.PageSize, whole.Total));
    }

    [Fact]
    public async Task LogsThresholdsEfficiencyChargebackAndReclamation()
    {
        using var scope = await StartAsync();
        var hre = scope.ServiceProvider.GetRequiredService<IHreService>();
        var configuration = scope.ServiceProvider.GetRequiredService<IHreConfigurationService>();

        // Production's KPI logs come back as one Warn then one Error, the first from db01; Staging
        // throws instead.
        var logs = await configuration.GetKpiLogsForGroupAsync("Production", 0);
        Assert.Equal([KpiLogLevel.Warn, KpiLogLevel.Error], logs.Select(x => x.LogLevel));
        Assert.Equal("db01", logs[0].System.Name);
        await Assert.ThrowsAnyAsync<Exception>(() => configuration.GetKpiLogsForGroupAsync("Staging", 0));
        Assert.Equal(90m, (await configuration.GetKpiThresholdsAsync()).Single(x => x.Type == "CPU").High);

        Assert.Equal(0.36m, (await hre.GetEfficiencyForGroupAsync("Production")).HourlySavings);
        // With 2 passed in, two cost centers come back, Operations before Finance.
        Assert.Equal(["Operations", "Finance"], (await hre.GetChargeBackSummaryAsync(2)).Select(x => x.CostCenter));
        Assert.Equal(["web01", "web02"], (await hre.GetChargeBackBySystemAsync("Web")).Select(x => x.System));
        // The reclamation totals are fetched once for each field: Total 5 and UnUsed 2.
        Assert.Equal((5, 2), ((await hre.GetReclamationByTotaAsync()).Total, (await hre.GetReclamationByTotaAsync()).UnUsed));
        // Only web02 is listed for reclamation in Web, while chargeback covers both web systems.
        Assert.Equal("web02", (await hre.GetReclamationBySystemAsync("Web")).Single().System);
    }

    [Fact]
    public async Task PricingChangesAndRefusals()
    {
        using var scope = await StartAsync();
        var configuration = scope.ServiceProvider.GetRequiredService<IHreConfigurationService>();

        // Raises the physical default price by 0.01; the row with this Id in the update's answer
        // must carry the new price, which stays in the shared host.
        var physical = (await configuration.GetDefaultPricingAsync()).Single(x => x.CustomProviderType == ProviderType.Physical);
        physical.PricePerCPU += 0.01m;
        Assert.Equal(physical.PricePerCPU, (await configuration.UpdateDefaultPricingAsync(physical)).Single(x => x.Id == physical.Id).PricePerCPU);
        // An unknown label: the engine changes nothing and answers no rows.
        Assert.Empty(await configuration.UpdateDefaultPricingAsync(new DefaultPricing { Label = "cloud-undefined", CustomProviderType = ProviderType.Virtual }));

        // A GUID label keeps the added row apart from any added earlier.
        var label = "medium-" + Guid.NewGuid().ToString("N");
        var added = await configuration.AddInstancePricingAsync(new InstancePricing
            { Label = label, CustomProviderType = ProviderType.Virtual, CPUNumber = 4, MemoryNumber = 16, Price = 0.2m, Available = true });
        // The add answers a list that includes the new row, picked out by its label.
        var medium = added.Single(x => x.Label == label);
        // Delete answers the remaining rows, which must no longer include it; deleting it a second
        // time answers no rows.
        Assert.DoesNotContain(await configuration.DeleteInstancePricingAsync(medium), x => x.Id == medium.Id);
        Assert.Empty(await configuration.DeleteInstancePricingAsync(medium));
    }
}
