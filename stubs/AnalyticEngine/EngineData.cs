// Stand-in for the remote analytic engine: the shape of its data file.
using Newtonsoft.Json.Linq;
namespace AnalyticEngine;

public class EngineData
{
    public List<SystemData> Systems { get; set; } = [];
    public List<GroupData> Groups { get; set; } = [];
    public List<DataSourceData> DataSources { get; set; } = [];
    public List<PointSizeData> PointSizes { get; set; } = [];
    public LicenseData License { get; set; } = new();

    /// <summary>
    /// The metrics every performance-monitored system has.
    /// </summary>
    public List<MetricData> Metrics { get; set; } = [];

    /// <summary>
    /// Health, efficiency, chargeback and reclamation results, logs, thresholds and pricing.
    /// </summary>
    public JObject Kpi { get; set; } = new();
}

public class MetricData
{
    public string Group { get; set; }
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public string Units { get; set; }
    /// <summary>Basic, Aggregated, Resource or Table.</summary>
    public string Kind { get; set; }
    public double Base { get; set; }
    public double Amplitude { get; set; }
    /// <summary>The resources of a resource metric, or the rows of a table metric.</summary>
    public List<string> Resources { get; set; } = [];
}

public class SystemData
{
    public string Guid { get; set; }
    public string Name { get; set; }
    /// <summary>Physical, Virtual, Vm, Cloud or Instance.</summary>
    public string Environment { get; set; }
    public string Platform { get; set; }
    public bool CpSupported { get; set; }
    public bool PmSupported { get; set; }
    public string ExtendedProperties { get; set; }
    /// <summary>For a VM, the host it runs on; for a host, the cluster it belongs to.</summary>
    public string Parent { get; set; }
    public Dictionary<string, string> Properties { get; set; } = [];
    public Dictionary<string, List<string>> WorkloadSets { get; set; } = [];
    public VmSettingsData VmSettings { get; set; }
    public CpuData Cpu { get; set; }
    public List<IoDeviceData> Io { get; set; } = [];
    public LoadData Load { get; set; }
}

/// <summary>
/// The measured load that a system's model input carries: CPU and disk busy, in percent.
/// </summary>
public class LoadData
{
    public decimal Cpu { get; set; }
    public decimal Disk { get; set; }
}

/// <summary>
/// The processor that discovery reports for a system.
/// </summary>
public class CpuData
{
    public string Model { get; set; }
    public string Type { get; set; }
    public string Speed { get; set; }
    public int Chips { get; set; }
    public int Cores { get; set; }
    public string Multithreading { get; set; }
}

/// <summary>
/// A controller or disk that discovery reports; a disk's Path names its controller.
/// </summary>
public class IoDeviceData
{
    public string Name { get; set; }
    public string Type { get; set; }
    public string Vendor { get; set; }
    public string Product { get; set; }
    public string Path { get; set; }
}

public class VmSettingsData
{
    public int CpuCount { get; set; }
    public int CpuLimit { get; set; }
    public int CpuReservation { get; set; }
    public int CpuShares { get; set; }
}

public class GroupData
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Parent { get; set; } = "";
    public List<string> Systems { get; set; } = [];
}

public class DataSourceData
{
    public string Name { get; set; }
    public string Module { get; set; }
    public int ObjectsCount { get; set; }
    public string Status { get; set; }
    public DateTimeOffset? LastRefreshed { get; set; }
}

public class PointSizeData
{
    public string Module { get; set; }
    public string Name { get; set; }
    public long Value { get; set; }
    public long Interval { get; set; }
}

public class LicenseData
{
    public int LimitCount { get; set; }
}
