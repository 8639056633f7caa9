/*
 * Registers two named connection strings, each paired with a Type key, through
 * AddConnectionStrings, and checks how they are looked up and applied to Entity Framework options.
 * Build returns a new provider for each test. The first test expects lookup to ignore the case of
 * the name, the type text to map onto ConnectionType, and the default connection to open on the
 * test PostgreSQL database; the second expects a SqlServer entry and an unknown name to be
 * refused.
 */
using Extensions.EntityFramework;
using Extensions.EntityFramework.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Xunit;

namespace Foundation.Tests;

public class ConnectionTests
{
    private static ServiceProvider Build()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["ConnectionStrings:DefaultConnection"] = Database.ConnectionString,
            ["ConnectionStrings:DefaultConnectionType"] = "postgresql",
            ["ConnectionStrings:Reports"] = "Server=localhost;Database=reports",
            ["ConnectionStrings:ReportsType"] = "SqlServer",
        }).Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddConnectionStrings(configuration);
        return services.BuildServiceProvider();
    }

    [Fact]
    public async Task NamedConnectionOpensOnPostgreSql()
    {
        using var provider = Build();
        var connections = provider.GetRequiredService<IOptions<ConnectionStringsOptions>>().Value;
        // The name is given in lower case, so this passes only if lookup ignores case.
        Assert.Equal(ConnectionType.PostgreSql, connections.GetConnection("defaultconnection")!.ConnectionType);
        Assert.Equal(ConnectionType.SqlServer, connections.GetConnection("Reports")!.ConnectionType);
        Assert.Null(connections.GetConnection("Missing"));

        // With no name given, ConfigureConnection is expected to use the default connection, and
        // CanConnectAsync proves it by opening a real connection.
        var options = new DbContextOptionsBuilder<DbContext>().ConfigureConnection(provider).Options;
        await using var context = new DbContext(options);
        Assert.True(await context.Database.CanConnectAsync());
    }

    [Fact]
    public void UnsupportedOrMissingConnectionIsRefused()
    {
        using var provider = Build();
        // A known name with an unsupported provider throws NotSupportedException, while an unknown
        // name throws ArgumentNullException.
        Assert.Throws<NotSupportedException>(() => new DbContextOptionsBuilder().ConfigureConnection(provider, "Reports"));
        Assert.Throws<ArgumentNullException>(() => new DbContextOptionsBuilder().ConfigureConnection(provider, "Missing"));
    }
}
