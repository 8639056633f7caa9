namespace Shared.Models.Status;

public enum DataSourceStatus
{
    Ok,
    Connected,
    Initializing,
    Refreshing,
    Blackout,
    Inactive,
    Error,
    Down,
}

/// <summary>
/// A data source's overall status and its status on each engine host.
/// </summary>
public class DataSourceStatuses
{
    public DataSourceStatus? Status { get; set; }
    public IList<DataSourceHostStatus> HostStatuses { get; set; } = new List<DataSourceHostStatus>();
}

public class DataSource : DataSourceStatuses
{
    public string Name { get; set; }
    public string Module { get; set; }
    public int ObjectsCount { get; set; }
}

public class DataSourceHostStatus
{
    public string Host { get; set; }
    public Uri AdminUrl { get; set; }
    public Uri DashboardsUrl { get; set; }
    public bool IsPrimary { get; set; }
    public DataSourceStatus? Status { get; set; }
}

/// <summary>
/// The data sources with the primary host's admin and dashboards addresses.
/// </summary>
public class DataSourceList : List<DataSource>
{
    public DataSourceList(IEnumerable<DataSource> dataSources) : base(dataSources)
    {
    }

    public Uri AdminUri { get; set; }
    public Uri DashboardsUri { get; set; }
}
