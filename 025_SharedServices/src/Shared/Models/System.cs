using Core.Models;

namespace Shared.Models;

/// <summary>
/// A system from the engine's "System Attributes", as stored in the Systems table.
/// </summary>
public class System : IModel<string>, IExtendedSystem, IMetricsApiSystem
{
    public string Id { get; set; }
    public string SecondaryId { get; set; }
    public string Name { get; set; }
    public SystemType Type { get; set; }
    public string Platform { get; set; }
    public bool CapacityPlansSupported { get; set; }
    public bool PerformanceMonitorSupported { get; set; }
    public IList<string> VirtualTypes { get; set; }
    public DateTimeOffset Created { get; set; }
    public DateTimeOffset LastModified { get; set; }
}

/// <summary>
/// The engine's "Environment" of a system.
/// </summary>
public enum SystemType
{
    Unknown,
    All,
    Physical,
    Virtual,
    Vm,
    Cloud,
    Instance,
}
