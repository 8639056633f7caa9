/*
 * Metric description plus its data values and time interval; Values starts as an empty list, not
 * null.
 */
using Shared.Models.Metrics;
using Shared.Services.Constraints;
using System.Collections.Generic;

namespace Metrics.Models;

public class MetricData : Metric, IMetricData
{
  public string MetricName { get; set; }
  public IList<IMetricDataValue> Values { get; set; } = new List<IMetricDataValue>();
  public TimeInterval Interval { get; set; }
}
