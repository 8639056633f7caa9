using Shared.Models.Status;

namespace Shared.Models;

/// <summary>
/// One engine host's answer to "get-status".
/// </summary>
public class AnalyticHostStatus
{
    public string Host { get; set; }
    public Uri AdminUrl { get; set; }
    public Uri DashboardsUrl { get; set; }
    public bool IsLeader { get; set; }
    public bool IsSecondary { get; set; }
    public IList<DataSource> DataSources { get; set; } = new List<DataSource>();
}

/// <summary>
/// A data source as one engine host reports it.
/// </summary>
public class AnalyticHostDataSourceStatus
{
    public string Host { get; set; }
    public Uri AdminUrl { get; set; }
    public Uri DashboardsUrl { get; set; }
    public bool IsLeader { get; set; }
    public bool IsPrimary { get; set; }
    public DataSource DataSource { get; set; }
}
