using System.ComponentModel.DataAnnotations;
using Core.Api.Controllers.Query;
using Core.Exceptions;
using Core.Paging;
using Microsoft.Extensions.DependencyInjection;
using Shared.Api.Controllers.Query;
using Shared.Jobs;
using Shared.Models;
using Shared.Models.Status;
using Shared.Services;
using Shared.Services.Constraints;
using Shared.Stores;
using Xunit;

namespace Shared.Tests;

[Collection("Engine")]
public class SharedServiceTests(SharedHost host)
{
    /// <summary>
    /// Interval-bound queries take this named interval. It is identified only by its name.
    /// </summary>
    private static readonly IInterval Week = new DefinedInterval { Name = "Last 7 Days" };

    /// <summary>
    /// Resolving from the test's scope ties scoped services, such as the EF context, to that test.
    /// </summary>
    private T Get<T>(IServiceScope scope) => scope.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Each caller runs the job again against the same database, so repeated synchronization has to
    /// leave the data consistent.
    /// </summary>
    private async Task<ISystemService> SynchronizedAsync(IServiceScope scope)
    {
        await host.SynchronizeAsync(scope);
        return Get<ISystemService>(scope);
    }

    [Fact]
    public async Task SystemsAreFoundAndFilteredAfterGetSystemsJob()
    {
        using var scope = host.Services.CreateScope();
        var systems = await SynchronizedAsync(scope);

        // A page size of 100 holds every active system, so Total and the enumerated items match.
        var all = await systems.FindAsync(new PagingConstraints(1, 100), activeOnly: true);
        Assert.Equal(8, all.Total);
        var db01 = all.Single(x => x.Name == "db01");
        Assert.Equal((SystemType.Physical, "linux", true), (db01.Type, db01.Platform, db01.CapacityPlansSupported));
        Assert.Equal(["Database", "Oracle"], db01.VirtualTypes.Order());

        // The parsed filter matches three systems, as the next assertions show.
        var filter = Get<IFilterParser>(scope).Parse<Models.System>("type=vm or name=@cloud");
        // Page 2 with size 2: three matches give TotalPages = ceil(3 / 2) = 2, and the second page
        // holds only the third match, web02.
        var page = await systems.FindAsync(new PagingConstraints(2, 2), filter);
        Assert.Equal((3L, 2, 2), (page.Total, page.Page, page.TotalPages));
        Assert.Equal(["web02"], page.Select(x => x.Name));
    }

    [Fact]
    public async Task WorkloadsVirtualMachinesAndHosts()
    {
        using var scope = host.Services.CreateScope();
        var systems = await SynchronizedAsync(scope);
        // The service methods below take ids, so names are mapped to ids first.
        var byName = (await systems.GetAllAsync()).ToDictionary(x => x.Name, x => x.Id);

        var sets = await systems.GetWorkloadSetsForSystemAsync(byName["db01"], Week);
        Assert.Equal(["Orders", "Billing"], sets.Single(x => x.Name == "Business").Workloads.Select(x => x.Name));
        Assert.Equal("web01", (await systems.GetVirtualMachinesForSystemAsync(byName["esx01"], Week)).Single().Name);
        Assert.Equal("esx02", (await systems.GetHostsForVirtualMachineAsync(byName["web02"], Week)).Single().Name);
        Assert.Equal(["esx01", "esx02"], (await systems.GetHostsForClusterAsync(byName["cluster01"], Week)).Select(x => x.Name).Order());
        // The engine reports CPU shares of 4000 for web01.
        Assert.Equal(4000, (await systems.GeVirtualMachineSettingsAsync(byName["web01"])).CpuShares);
        Assert.Equal("Linux 5.14", (await systems.GetPropertiesForSystemAsync(byName["db01"], new GetPropertiesConstraints { Interval = Week }))["Operating System"]);
        // A virtual machine has no workload sets of its own.
        Assert.Null(await systems.GetWorkloadSetsForSystemAsync(byName["web01"], Week));
        // An unknown id throws, whereas the virtual machine above yields null, so callers must
        // handle both outcomes.
        await Assert.ThrowsAsync<NotFoundException>(() => systems.GetWorkloadSetsForSystemAsync("no-such-id", Week));
    }

    [Fact]
    public async Task Groups()
    {
        using var scope = host.Services.CreateScope();
        var systems = await SynchronizedAsync(scope);

        // The asserted order is not sorted, so this checks the order in which the service returns
        // groups.
        Assert.Equal(["Cloud", "Production"], (await systems.FindGroupsAsync("Performance Monitor")).Select(x => x.Name));
        // "production" finds "Production", so group names match ignoring case; with "web" the
        // group lists only web01.
        var production = await systems.FindGroupAsync("Performance Monitor", "production", "web");
        Assert.Equal(("Production", "web01"), (production.Name, production.Systems.Single().Name));
        // An unknown group gives null rather than NotFoundException.
        Assert.Null(await systems.FindGroupAsync("Performance Monitor", "Staging"));
    }

    [Fact]
    public async Task DataSourcesTheirStatusAndRefresh()
    {
        using var scope = host.Services.CreateScope();
        var configuration = Get<IConfigurationService>(scope);

        // Data sources come through the configuration service, so no synchronization is needed
        // first.
        var all = await configuration.GetAllDataSourcesAsync();
        Assert.Equal(["azure", "linux-agents", "vcenter"], all.Select(x => x.Name).Order());
        Assert.Equal(new Uri("http://engine-a/admin"), all.AdminUri);
        // "AZURE" finds the data source named "azure".
        var azure = await configuration.GetDataSourceStatusAsync("AZURE");
        Assert.Equal(DataSourceStatus.Inactive, azure.Status);
        Assert.Equal(2, azure.HostStatuses.Count);
        await Assert.ThrowsAsync<NotFoundException>(() => configuration.GetDataSourceStatusAsync("none"));

        Assert.True((await configuration.RefreshDataSourceAsync("vcenter")).Succeeded);
        // Unlike the status lookup above, refreshing an unknown name reports the failure in the
        // result instead of throwing.
        var missing = await configuration.RefreshDataSourceAsync("none");
        Assert.IsType<NotFoundException>(Assert.Single(missing.Errors));
    }

    [Fact]
    public async Task LicenceKeyIsRefused()
    {
        using var scope = host.Services.CreateScope();
        // Synchronization matters here: the licence status counts the 8 systems that the first
        // test also sees.
        await SynchronizedAsync(scope);
        var configuration = Get<IConfigurationService>(scope);

        var result = await configuration.SaveLicenseKeyAsync("AAAA-BBBB-CCCC");
        Assert.False(result.Succeeded);
        Assert.Equal("The license key is not valid.", Assert.Single(result.Errors).Message);
        var status = await configuration.GetLicenseStatusAsync();
        Assert.Equal((8, 50), (status.SystemCount, status.LimitCount));
    }

    [Fact]
    public void IntervalSizeTheDataSourcesDoNotOfferIsRefused()
    {
        using var scope = host.Services.CreateScope();
        // The scope's provider is handed to the ValidationContext so that validation attributes
        // can resolve services, here the interval sizes the data sources offer. The final true
        // validates all properties.
        string[] Validate(long size)
        {
            var parameters = new GetMetricDataParameters { Back = 3600, IntervalSize = size };
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(parameters, new ValidationContext(parameters, scope.ServiceProvider, null), results, true);
            return results.Select(x => x.ErrorMessage).ToArray();
        }

        // 300 is one of the offered sizes, so validation passes.
        Assert.Empty(Validate(300));
        var error = Assert.Single(Validate(60));
        Assert.StartsWith("Invalid value.  Valid values [", error);
        // The slice drops everything up to '[' and the last two characters of the message, leaving
        // the comma-separated values; sorting them removes any dependence on their order in the
        // message.
        Assert.Equal(["20", "300", "3600"], error[(error.IndexOf('[') + 1)..^2].Split(',').Order());
    }

    [Fact]
    public async Task SystemStoreMatchesNamesIgnoringCase()
    {
        using var scope = host.Services.CreateScope();
        var store = Get<ISystemStore>(scope);

        var created = new Models.System { Id = "guid-1", Name = "Mainframe", Type = SystemType.Physical, Platform = "zos" };
        Assert.True((await store.CreateOrUpdateAsync(created)).Succeeded);
        // Same Id with a name in different case: CreateOrUpdateAsync must update the existing row,
        // not add a second one.
        var updated = new Models.System { Id = "guid-1", Name = "MAINFRAME", Type = SystemType.Physical, Platform = "zos", VirtualTypes = ["LPAR"] };
        Assert.True((await store.CreateOrUpdateAsync(updated)).Succeeded);

        // A lower-case lookup finds the single row. It carries the updated casing and the LPAR
        // virtual type, so the update replaced the stored name and virtual types.
        var found = await store.FindByNamesAsync(["mainframe"]);
        Assert.Equal((created.Id, "MAINFRAME", "LPAR"), (found.Single().Id, found.Single().Name, found.Single().VirtualTypes.Single()));
    }
}
