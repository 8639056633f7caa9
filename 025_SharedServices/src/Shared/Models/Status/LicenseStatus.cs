namespace Shared.Models.Status;

/// <summary>
/// How many systems the engine monitors, and how many its licence allows.
/// </summary>
public class LicenseStatus
{
    public int SystemCount { get; set; }
    public int LimitCount { get; set; }
}

/// <summary>
/// One engine host's synchronisation state, a row of "get-service-status".
/// </summary>
public class AnalyticSyncStatus
{
    public string Host { get; set; }
    public bool IsPrimary { get; set; }
    public DateTimeOffset? DateCreated { get; set; }
    public DateTimeOffset? DateLastUpdated { get; set; }
    public DateTimeOffset? DateLastHeartBeat { get; set; }
    public bool IsReadyForUpdates { get; set; }
    public ICollection<string> DisabledQueues { get; set; } = new List<string>();
}
