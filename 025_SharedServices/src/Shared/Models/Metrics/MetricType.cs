namespace Shared.Models.Metrics;

/// <summary>
/// The kind of a metric. The services name the same kinds differently, so those names share one
/// value: the engine's replies say Standard/Aggregate/Table, the metrics service Basic/Aggregated/
/// HiResource, the metrics API links Collection/Resource/Table, and the predictor's metric mappings
/// tell Sample (its default) from Aggregated (asked for as Derived, linked as Specific).
/// </summary>
public enum MetricType
{
    /// <summary>A predictor metric's plain series, the default of its lookups.</summary>
    Sample = 0,
    Raw = Sample,
    NonNegotiable = Sample,
    Generic = Sample,

    /// <summary>A series of values collected over time, aggregated or not.</summary>
    Collection = 1,
    Standard = Collection,
    Basic = Collection,
    Aggregate = Collection,
    Aggregated = Collection,
    Derived = Collection,
    Specific = Collection,

    /// <summary>One series per resource (disk, interface …).</summary>
    Resource = 2,

    /// <summary>Rows of named columns.</summary>
    Table = 3,
    HiResource = Table,
}
