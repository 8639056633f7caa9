/*
 * Builds a dependency-injection container with the shared API, the Entity Framework stores, the
 * message-queue connector, metrics and Hre, then drops and recreates the test database. xUnit
 * creates it once for the "Engine" collection, so every test class in that collection shares one
 * provider and one database. Tests open their own scopes from Services. SynchronizeAsync and
 * RunAsync run Hangfire jobs directly, without a Hangfire server.
 */
using Extensions.EntityFramework;
using Extensions.EntityFramework.Configuration;
using Hangfire;
using Hangfire.InMemory;
using Hangfire.Server;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MqConnector.Configuration;
using MqConnector.Configuration.DependencyInjection;
using Npgsql;
using Shared.Api.Configuration.DependencyInjection;
using Shared.Configuration;
using Hre.Configuration.DependencyInjection;
using Metrics.Configuration.DependencyInjection;
using Shared.EntityFramework;
using Xunit;

namespace Shared.Tests;

/// <summary>
/// The shared services as the API server registers them: the shared API, the EF stores on a
/// database of their own, and the engine stand-in that .ci/run starts on 127.0.0.1:5672.
/// </summary>
public sealed class SharedHost : IAsyncLifetime
{
    /// <summary>
    /// The server, user and port come from MIDENO_TEST_DB when it is set, but Database is always
    /// replaced, so these tests get a database of their own.
    /// </summary>
    private static readonly string ConnectionString = new NpgsqlConnectionStringBuilder(
        Environment.GetEnvironmentVariable("MIDENO_TEST_DB")
        ?? "Host=localhost;Port=5432;Database=mideno_tests;Username=mideno;Password=mideno") { Database = "mideno_tests_shared" }.ConnectionString;

    /// <summary>
    /// Null until InitializeAsync has run.
    /// </summary>
    public ServiceProvider Services { get; private set; }

    public async Task InitializeAsync()
    {
        // Stands in for app settings so that the connection-string registration and the store's
        // ConfigureConnection find a DefaultConnection.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["ConnectionStrings:DefaultConnection"] = ConnectionString,
        }).Build();
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddConnectionStrings(configuration);
        services.AddMqConnector().AddConnector(options =>
        {
            options.Host = "127.0.0.1";
            options.Receiver = new MqReceiverOptions { MessageTimeout = 10000, OpenTimeout = 5000 };
        });
        services.Configure<AnalyticOptions>(options => options.AnalyticServiceHosts = 2);
        services.AddSharedApi(shared => shared.AddEntityFrameworkStores((provider, options) => options.ConfigureConnection(provider)));
        MetricsServiceCollectionExtensions.AddMetrics(services);
        services.AddHre();
        Services = services.BuildServiceProvider();

        // The scope is disposed at the end of the method, so this context does not outlive setup.
        using var scope = Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<SharedContext>();
        // Deleting before creating makes each run start from an empty schema, whatever an earlier
        // run left behind.
        await context.Database.EnsureDeletedAsync();
        await context.Database.EnsureCreatedAsync();
    }

    /// <summary>
    /// Disposing the provider also disposes the singletons it created, including the connector.
    /// </summary>
    public Task DisposeAsync() => Services.DisposeAsync().AsTask();

    /// <summary>
    /// Fills the Systems table from the engine, as the API server's start does.
    /// </summary>
    public async Task SynchronizeAsync(IServiceScope scope) =>
        await RunAsync(ActivatorUtilities.CreateInstance<Shared.Jobs.GetSystemsJob>(scope.ServiceProvider));

    /// <summary>
    /// Runs a job as Hangfire would, with a context of its own.
    /// </summary>
    public static async Task RunAsync(Hangfire.Monitoring.Api.Models.IJob job)
    {
        // A fresh in-memory storage per call means no job state carries over from one run to the
        // next.
        var storage = new InMemoryStorage();
        using var connection = storage.GetConnection();
        // The job gets the fixed id "1", no job definition, the current UTC time and a token that
        // is not cancelled.
        await job.ExecuteAsync(new PerformContext(storage, connection, new BackgroundJob("1", null, DateTime.UtcNow), new JobCancellationToken(false)));
    }
}

/// <summary>
/// Classes marked [Collection("Engine")] receive this one SharedHost instance, and xUnit does not
/// run them in parallel with each other.
/// </summary>
[CollectionDefinition("Engine")]
public class EngineCollection : ICollectionFixture<SharedHost>
{
}
