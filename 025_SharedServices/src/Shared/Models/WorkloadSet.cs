namespace Shared.Models;

/// <summary>
/// A named set of a system's workloads.
/// </summary>
public class WorkloadSet
{
    public string Name { get; set; }
    public IList<Workload> Workloads { get; set; } = new List<Workload>();

    /// <summary>
    /// A copy with its own list of (copied) workloads.
    /// </summary>
    public WorkloadSet Copy() => new()
    {
        Name = Name,
        Workloads = Workloads?.Select(x => new Workload { Name = x.Name }).ToList(),
    };
}

public class Workload
{
    public virtual string Name { get; set; }
}
