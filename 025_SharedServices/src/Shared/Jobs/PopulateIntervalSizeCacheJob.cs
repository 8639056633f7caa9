using Hangfire.Console;
using Hangfire.Monitoring.Api.Models;
using Hangfire.Server;
using Shared.Services;

namespace Shared.Jobs;

/// <summary>
/// Reloads the interval sizes that the data sources offer into the interval-size cache.
/// </summary>
public class PopulateIntervalSizeCacheJob(IConfigurationService configurationService) : IRecurringJob
{
    public virtual string Name => "PopulateIntervalSizeCache";

    public async Task ExecuteAsync(PerformContext context)
    {
        context.CancellationToken.ThrowIfCancellationRequested();
        var pointSizes = await configurationService.GetAllDataSourceModulePointSizesAsync(refreshCache: true);
        context.WriteLine($"{pointSizes.Count} interval sizes cached.");
    }
}

/// <summary>
/// Fills the interval-size cache once at start.
/// </summary>
public class StartupPopulateIntervalSizeCacheJob(IConfigurationService configurationService)
    : PopulateIntervalSizeCacheJob(configurationService), IStartupJob
{
    public override string Name => "StartupPopulateIntervalSizeCache";

    public bool Enabled => true;
}
