using Extensions.EntityFramework;
using Extensions.EntityFramework.Configuration;
using Extensions.Hangfire;
using Hangfire;
using Hangfire.InMemory;
using Hangfire.Server;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MqConnector.Configuration;
using MqConnector.Configuration.DependencyInjection;
using Npgsql;
using Predictor.Api.Configuration.DependencyInjection;
using Predictor.Configuration;
using Predictor.Configuration.DependencyInjection;
using Predictor.EntityFramework;
using Xunit;

namespace Predictor.Tests;

/// <summary>
/// The predictor as the API server registers it (018's ConfigurePredictorApi with 010's stores), on
/// a database of its own whose schema comes from EnsureCreated, and the engine stand-in that
/// .ci/run starts on 127.0.0.1:5672. The hardware catalogue is the API server's Files/tq.tqm.
/// </summary>
public sealed class PredictorHost : IAsyncLifetime
{
    private static readonly string ConnectionString = new NpgsqlConnectionStringBuilder(
        Environment.GetEnvironmentVariable("MIDENO_TEST_DB")
        ?? "Host=localhost;Port=5432;Database=mideno_tests;Username=mideno;Password=mideno") { Database = "mideno_tests_predictor" }.ConnectionString;

    public ServiceProvider Services { get; private set; }

    public async Task InitializeAsync()
    {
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
        services.Configure<PredictorOptions>(options => options.FileCache = AppContext.BaseDirectory);
        services.AddControllers().ConfigurePredictorApi(builder =>
            builder.AddEntityFrameworkStores((provider, options) => options.ConfigureConnection(provider))
                .AddJobStorage((provider, config) => config.ConfigureConnection(provider, "DefaultConnection", "jobs")));
        Services = services.BuildServiceProvider();

        using var scope = Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<PredictorContext>();
        await context.Database.EnsureDeletedAsync();
        await context.Database.EnsureCreatedAsync();
    }

    public Task DisposeAsync() => Services.DisposeAsync().AsTask();

    /// <summary>
    /// Imports the hardware catalogue once, whichever test asks first.
    /// </summary>
    public Task ImportHardwareAsync() => _import ??= RunAsync<Predictor.Jobs.ImportHardwareDefinitionsJob>();

    private Task _import;

    /// <summary>
    /// Runs a job as Hangfire would, in a scope of its own; a cancelled run has its cancellation
    /// already requested.
    /// </summary>
    public Task RunAsync<TJob>() where TJob : Hangfire.Monitoring.Api.Models.IJob => RunAsync<TJob>((job, context) => job.ExecuteAsync(context));

    public async Task RunAsync<TJob>(Func<TJob, PerformContext, Task> execute, bool cancelled = false)
    {
        using var scope = Services.CreateScope();
        var storage = new InMemoryStorage();
        using var connection = storage.GetConnection();
        await execute(ActivatorUtilities.CreateInstance<TJob>(scope.ServiceProvider),
            new PerformContext(storage, connection, new BackgroundJob("1", null, DateTime.UtcNow), new JobCancellationToken(cancelled)));
    }
}

[CollectionDefinition("Predictor")]
public class PredictorCollection : ICollectionFixture<PredictorHost>
{
}
