/*
 * Checks that filter text is parsed into a LINQ predicate over the Host model, by applying it to
 * four in-memory hosts and comparing the names that match, in order. Parser builds a new service
 * provider with logging, AutoMapper and filtering registered and resolves IFilterParser from a
 * scope, so each Apply call is independent of the others.
 */
using Core.Api.Controllers.Query;
using Core.Extensions;
using Core.Filter;
using Core.Filter.Configuration.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CoreApi.Tests;

public class FilterTests
{
    public enum State { Ok, Warning, Critical }

    public class Host
    {
        public string Name { get; set; }
        public State State { get; set; }
        public int? HealthScore { get; set; }
        public bool Virtual { get; set; }
        public List<string> Groups { get; set; } = [];
    }

    private static readonly Host[] Hosts =
    [
        new() { Name = "db01", State = State.Ok, HealthScore = 90, Groups = ["Prod"] },
        new() { Name = "db02", State = State.Critical, HealthScore = 20, Virtual = true },
        new() { Name = "web-01", State = State.Warning, Groups = ["Prod", "Web"] },
        new() { Name = "App.Gateway", State = State.Ok, HealthScore = 60, Virtual = true },
    ];

    private static IFilterParser Parser()
    {
        var services = new ServiceCollection().AddLogging();
        services.AddAutoMapper(_ => { }, Array.Empty<System.Reflection.Assembly>());
        services.AddFiltering();
        return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IFilterParser>();
    }

    private static string[] Apply(string filter) =>
        Hosts.AsQueryable().Where(Parser().Parse<Host>(filter)).Select(x => x.Name).ToArray();

    [Fact]
    public void FilterTextBecomesAnExpression()
    {
        Assert.Equal(["db01", "App.Gateway"], Apply("state=ok and healthScore >= 50"));
        // Property names and values match regardless of case, and a list property such as Groups
        // matches when any of its elements does.
        Assert.Equal(["db02", "web-01"], Apply("NAME=@DB02 or groups=@web"));
        // "|" separates alternative values, and an alternative that matches no host, such as db03,
        // changes nothing.
        Assert.Equal(["db01", "db02"], Apply("name=db01|db02|db03"));
        // Only db01 and web-01 are not virtual, and both pass the state test: Ok and Warning are
        // not Critical, so web-01's missing HealthScore never matters.
        Assert.Equal(["db01", "web-01"], Apply("not virtual and (state!=critical or healthScore<10)"));
        // A bare property used as a condition on a nullable int: "not healthScore" matches only
        // web-01, whose HealthScore is null.
        Assert.Equal(["web-01"], Apply("not healthScore"));
        Assert.Equal(["App.Gateway"], Apply("name=app.gateway"));
        // An empty filter matches every host.
        Assert.Equal(Hosts.Length, Apply("").Length);
    }

    /// <summary>
    /// An empty value, an unknown property, a value that does not convert to the property's type
    /// and an unknown operator must each throw InvalidFilterException or a subclass of it.
    /// </summary>
    [Theory]
    [InlineData("name=")]
    [InlineData("size=3")]
    [InlineData("healthScore=high")]
    [InlineData("name ! db01")]
    public void MalformedFilterIsRefused(string filter)
    {
        Assert.ThrowsAny<InvalidFilterException>(() => Apply(filter));
    }
}
