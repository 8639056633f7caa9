/*
 * Holds a calendar of values for one metric name over a time interval, built on the Metric base
 * type.
 */
using System.Collections.Generic;

namespace Metrics.Models
{
    public class HighResolutionCalendar : Metric
    {
        public string MetricName { get; set; }

        public Shared.Services.Constraints.TimeInterval Interval { get; set; }
        public IList<HighResolutionCalendarValue> Values { get; set; } = new List<HighResolutionCalendarValue>();
    }
}
