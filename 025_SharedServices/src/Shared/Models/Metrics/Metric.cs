using Shared.Services.Constraints;

namespace Shared.Models.Metrics;

public interface IMetric
{
    string Name { get; }
    MetricType Type { get; }
    string Units { get; }
}

/// <summary>
/// A metric's values over an interval.
/// </summary>
public interface IMetricData : IMetric
{
    string MetricName { get; }
    IList<IMetricDataValue> Values { get; }
    TimeInterval Interval { get; }
}

/// <summary>
/// One value of a metric's data: a sample, a resource's sample or a table row.
/// </summary>
public interface IMetricDataValue
{
}

public class MetricDataValue : IMetricDataValue
{
    public DateTimeOffset Date { get; set; }
    public decimal Value { get; set; }
}

/// <summary>
/// A value of one resource's series.
/// </summary>
public class ResourceMetricDataValue : MetricDataValue
{
    public string Resource { get; set; }
}

/// <summary>
/// A table row: its cells by column name.
/// </summary>
public class TableMetricDataValue : Dictionary<string, object>, IMetricDataValue
{
    public TableMetricDataValue() : base(StringComparer.OrdinalIgnoreCase)
    {
    }

    public void SetValue(string name, object value) => this[name] = value;
}

public class MetricGroup
{
    public string Name { get; set; }
}
