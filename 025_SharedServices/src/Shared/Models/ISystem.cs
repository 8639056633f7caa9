namespace Shared.Models;

/// <summary>
/// A monitored system as the engine names it.
/// </summary>
public interface ISystem
{
    string Id { get; }
    string Name { get; }
    SystemType Type { get; }
    string Platform { get; }
}

/// <summary>
/// A system with its support flags and virtual types.
/// </summary>
public interface IExtendedSystem : ISystem
{
    bool CapacityPlansSupported { get; }
    bool PerformanceMonitorSupported { get; }
    IList<string> VirtualTypes { get; }
}

/// <summary>
/// A system known to the metrics API by a second id.
/// </summary>
public interface IMetricsApiSystem : ISystem
{
    string SecondaryId { get; }
}
