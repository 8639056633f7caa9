namespace Shared.Models.Metrics;

/// <summary>
/// The kind of a metric. The services name the same kinds differently (the engine's replies say
/// Standard/Aggregate/Table, the metrics service Basic/Aggregated/HiResource, the predictor
/// Sample/Generic/Specific/Derived), so those names share one value each.
/// </summary>
public enum MetricType
{
    /// <summary>One value per point in time.</summary>
    Standard = 0,
    Basic = Standard,
    Sample = Standard,
    Raw = Standard,
    Generic = Standard,
    NonNegotiable = Standard,

    /// <summary>Values aggregated over the interval.</summary>
    Aggregate = 1,
    Aggregated = Aggregate,
    Derived = Aggregate,
    Specific = Aggregate,

    /// <summary>One series per resource (disk, interface …).</summary>
    Resource = 2,

    /// <summary>Rows of named columns.</summary>
    Table = 3,
    HiResource = Table,
    Collection = Table,
}
