/*
 * Metric that also carries a metric name, a time interval and a list of data values for that
 * interval.
 */
using System.Collections.Generic;
using Core.Models;
using Shared.Models.Metrics;
using Shared.Services.Constraints;

namespace Predictor.Models
{
    public class MetricData : Metric, IMetricData
    {
        public string MetricName { get; set; }

        public TimeInterval Interval { get; set; }

        public IList<IMetricDataValue> Values { get; set; }
    }
}
