using Core.Extensions;
using Hangfire;
using Hangfire.Console;
using Hangfire.Monitoring.Api.Models;
using Hangfire.Server;
using Shared.Services;

namespace Shared.Jobs;

/// <summary>
/// Fills the Systems table from the engine's "System Attributes": at start, and then on the
/// schedule of the "GetSystemList" job settings.
/// </summary>
[DisableConcurrentExecution(600)]
public class GetSystemsJob(IAnalyticService analyticService, ISystemService systemService) : IRecurringJob, IStartupJob
{
    public string Name => "GetSystemList";

    public bool Enabled => true;

    public async Task ExecuteAsync(PerformContext context)
    {
        context.CancellationToken.ThrowIfCancellationRequested();
        context.WriteLine("Getting systems from the analytic engine.");

        var systems = await analyticService.GetSystemsAsync();
        systems.ThrowOnFailure();
        (await systemService.CreateOrUpdateAsync(systems.Value)).ThrowOnFailure();

        context.WriteLine($"{systems.Value.Count} systems updated.");
    }
}
