/*
 * Per-group availability: a collection rate plus an intervals list that starts empty.
 */
using System.Collections.Generic;

namespace Metrics.Models;

public class MetricGroupAvailability
{
  public string Group { get; set; }
  public IntervalAvailability CollectionRate { get; set; }
  public IList<IntervalAvailability> Intervals { get; set; } = new List<IntervalAvailability>();
}
