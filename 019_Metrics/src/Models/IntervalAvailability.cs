/*
 * A TimeInterval plus an integer Interval, used in group availability data.
 */
using Shared.Services.Constraints;

namespace Metrics.Models;

public class IntervalAvailability : TimeInterval
{
  public int Interval { get; set; }
}
