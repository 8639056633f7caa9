/*
 * Settable implementation of IMetric describing one metric's names, description, units and type.
 */
using Shared.Models.Metrics;

namespace Metrics.Models;

public class Metric : IMetric
{
  public string DisplayName { get; set; }
  public string Description { get; set; }
  public string Units { get; set; }
  public string Name { get; set; }
  public MetricType Type { get; set; }
}
