/*
 * Checks metric groups, metric series, resources and their links against the engine, through the
 * host shared by the Engine collection, along with the rules that refuse malformed queries. Each
 * test gets a scope synchronized by the host together with db01's id, and disposes the scope
 * itself. Links are built with a URL helper that writes the route name, so the tests can tell
 * which route each link targets.
 */
using AutoMapper;
using Metrics.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.Extensions.DependencyInjection;
using Shared.Api.Controllers.Query;
using Shared.Models.Metrics;
using Shared.Services;
using Shared.Services.Constraints;
using Xunit;

namespace Shared.Tests;

[Collection("Engine")]
public class MetricsTests(SharedHost host)
{
    /// <summary>
    /// Links as the route name and values; the API server's come from its routes.
    /// </summary>
    private class RouteNameUrlHelper : IUrlHelper
    {
        public ActionContext ActionContext => null;
        public string Action(UrlActionContext actionContext) => null;
        public string Content(string contentPath) => contentPath;
        public bool IsLocalUrl(string url) => true;
        /// <summary>
        /// Writes the route name followed by the route values, so an Href starts with the name of
        /// the route it targets, for example Metrics.GetMetricByName.
        /// </summary>
        public string RouteUrl(UrlRouteContext routeContext) => $"{routeContext.RouteName}{routeContext.Values}";
        public string Link(string routeName, object values) => $"{routeName} {values}";
    }

    private async Task<(IServiceScope Scope, string Db01)> StartAsync()
    {
        var scope = host.Services.CreateScope();
        await host.SynchronizeAsync(scope);
        // The id of db01 is looked up by name after synchronizing, so each test uses whatever id
        // the engine has given it.
        var db01 = (await scope.ServiceProvider.GetRequiredService<ISystemService>().GetAllAsync()).Single(x => x.Name == "db01").Id;
        return (scope, db01);
    }

    [Fact]
    public async Task GroupsMetricsAndTheirLinks()
    {
        var (scope, db01) = await StartAsync();
        // Discarding into a using variable disposes the scope at the end of the test.
        using var _ = scope;
        var metrics = scope.ServiceProvider.GetRequiredService<IMetricService>();

        var groups = await metrics.GetAllMetricGroupsAsync(db01);
        // The names are ordered before comparing, so the order in which the engine lists groups
        // doesn't matter.
        Assert.Equal(["CPU", "Disk", "IO", "Memory", "Processes"], groups.Select(x => x.Name).Order());
        var cpu = groups.Single(x => x.Name == "CPU").Metrics;
        Assert.Equal([MetricType.Basic, MetricType.Aggregated], cpu.Select(x => x.Type));
        Assert.Equal(MetricType.Resource, groups.Single(x => x.Name == "Disk").Metrics.Single().Type);

        // Every kind the engine reports gets a link; a predictor's plain kind has none here.
        var factory = new global::Metrics.Api.ViewModels.ModelFactory(new RouteNameUrlHelper(), scope.ServiceProvider.GetRequiredService<IMapper>());
        var views = factory.Create(groups.SelectMany(x => x.Metrics), db01, "CPU");
        // Each metric gets exactly one link, and it points to the by-name route.
        Assert.All(views, x => Assert.StartsWith("Metrics.GetMetricByName", x.Links.Single().Href));
        var data = await metrics.GetMetricDataAsync(new GetMetricDataConstraints
            { SystemId = db01, GroupName = "Disk", MetricName = "Busy", Back = 3600, TopN = 2 });
        // Passing topN makes the factory link to the top-N route instead.
        Assert.StartsWith("Metrics.GetTopNMetricByName", factory.Create(data, db01, "Disk", new GetMetricDataParameters { Back = 3600 }, topN: 2).Links.Single().Href);
        // The factory has no link for a Sample metric, so it refuses one.
        Assert.Throws<NotSupportedException>(() => factory.Create(new global::Metrics.Models.MetricData { Name = "Usage", Type = MetricType.Sample, Interval = data.Interval }, db01, "CPU", new GetMetricDataParameters { Back = 3600 }));
    }

    [Fact]
    public async Task SeriesOfAMetricAndItsResources()
    {
        var (scope, db01) = await StartAsync();
        using var _ = scope;
        var metrics = scope.ServiceProvider.GetRequiredService<IMetricService>();
        var resources = scope.ServiceProvider.GetRequiredService<IResourceService>();
        var end = DateTimeOffset.UtcNow;

        var usage = await metrics.GetMetricDataAsync(new GetMetricDataConstraints
        {
            SystemId = db01, GroupName = "CPU", MetricName = "Usage", IntervalSize = 300,
            Interval = new TimeInterval { StartTime = end.AddHours(-1), EndTime = end },
        });
        // An hour at 300 s per point is 3600 / 300 = 12 points. The range of 11 to 13 allows for
        // partial intervals at either end.
        Assert.InRange(usage.Values.Count, 11, 13);
        Assert.All(usage.Values.Cast<MetricDataValue>(), x => Assert.InRange(x.Value, 15m, 65m));

        var top = await metrics.GetMetricDataAsync(new GetMetricDataConstraints { SystemId = db01, GroupName = "Disk", MetricName = "Busy", Back = 3600, TopN = 2 });
        // TopN 2 limits the values to exactly two distinct disks.
        Assert.Equal(2, top.Values.Cast<ResourceMetricDataValue>().Select(x => x.Resource).Distinct().Count());

        var disks = await resources.GetAllResourcesAsync(new GetResourcesConstraints { SystemId = db01, GroupName = "Disk", MetricName = "Busy", Back = 3600 });
        Assert.Equal(["sda", "sdb", "sdc"], disks.Select(x => x.Name));
        // The resource is requested as "SDB" yet the values carry "sdb", so the name is expected
        // to match without regard to case.
        var sdb = await resources.GetResourceDataAsync(new GetResourceDataConstraints { SystemId = db01, GroupName = "Disk", MetricName = "Busy", ResourceName = "SDB", Back = 3600 });
        Assert.All(sdb.Values.Cast<ResourceMetricDataValue>(), x => Assert.Equal("sdb", x.Resource));

        var availability = await metrics.GetAvailabilityForMetricGroupAsync(db01, "Disk");
        Assert.Equal(300, availability.CollectionRate.Interval);
        Assert.Equal(24, (await metrics.GetHighResolutionCalendarForSystemAsync(db01)).Values.Count);
    }

    [Fact]
    public async Task QueriesOutsideTheRulesAreRefused()
    {
        var (scope, db01) = await StartAsync();
        using var _ = scope;
        var metrics = scope.ServiceProvider.GetRequiredService<IMetricService>();
        var now = DateTimeOffset.UtcNow;

        // Back and an explicit Interval are two ways of giving the time range, and giving both is
        // refused.
        await Assert.ThrowsAsync<ArgumentException>(() => metrics.GetMetricDataAsync(new GetMetricDataConstraints
            { SystemId = db01, GroupName = "CPU", MetricName = "Usage", Back = 60, Interval = new TimeInterval { StartTime = now, EndTime = now } }));
        // A TopN of 0 is out of range.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => metrics.GetMetricDataAsync(new GetMetricDataConstraints
            { SystemId = db01, GroupName = "Disk", MetricName = "Busy", Back = 60, TopN = 0 }));
        // TopN and BottomN cannot be combined in one query.
        await Assert.ThrowsAsync<ArgumentException>(() => metrics.GetMetricDataAsync(new GetMetricDataConstraints
            { SystemId = db01, GroupName = "Disk", MetricName = "Busy", Back = 60, TopN = 1, BottomN = 1 }));
        // CPU Usage is not a resource metric, unlike Disk Busy, so a top-N query on it is not
        // supported.
        await Assert.ThrowsAsync<NotSupportedException>(() => metrics.GetMetricDataAsync(new GetMetricDataConstraints
            { SystemId = db01, GroupName = "CPU", MetricName = "Usage", Back = 60, TopN = 1 }));
        // An unknown group comes back as null from the finder but raises NotFoundException from
        // the availability call.
        Assert.Null(await metrics.FindGroupByNameAsync(db01, "Network"));
        await Assert.ThrowsAsync<Core.Exceptions.NotFoundException>(() => metrics.GetAvailabilityForMetricGroupAsync(db01, "Network"));
    }
}
