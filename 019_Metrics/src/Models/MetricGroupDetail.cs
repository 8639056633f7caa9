/*
 * MetricGroup plus its metrics; Metrics has no default value and starts null.
 */
using Shared.Models.Metrics;
using System.Collections.Generic;

namespace Metrics.Models;

public class MetricGroupDetail : MetricGroup
{
  public IList<Metric> Metrics { get; set; }
}
