using Shared.Models.Status;

namespace Shared.Models;

/// <summary>
/// A back-end service that the API server talks to.
/// </summary>
public class Service
{
    public string Name { get; set; }
}

public class ServiceOverview
{
    public string Name { get; set; }
}

/// <summary>
/// The analytic engine with the synchronisation status of each of its hosts.
/// </summary>
public class AnalyticService : Service
{
    public IList<AnalyticSyncStatus> SynchronizationStatus { get; set; } = new List<AnalyticSyncStatus>();
}

/// <summary>
/// Which node of the engine answered.
/// </summary>
public enum ServiceNode
{
    Primary,
    Secondary,
}
