namespace Shared.Services.Constraints
{
    /// <summary>
    /// Implements the interval constraints contract directly rather than through
    /// GetMetricConstraints, so it has no IntervalSize, MetricType or TopN. A null or empty
    /// SystemId or GroupName widens the query.
    /// </summary>
    public class GetResourcesConstraints : IIntervalDataConstraints
    {
        /// <summary>
        /// The id of the system for which to retrieve resources.  Null or empty results in a query
        /// that returns all resources.
        /// </summary>
        public string SystemId { get; set; }

        /// <summary>
        /// The id of the data source from which to retrieve resources.  Null or empty results in a query
        /// that returns all resources.
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// The name of the database metric.
        /// </summary>
        public string MetricName { get; set; }

        /// <summary>
        /// The interval for which to retrieve configuration.
        /// </summary>
        public IInterval Interval { get; set; }
        
        /// <summary>
        /// The number of configurations to retrieve beginning at the current for given interval time.  If not provided, defaults to 1.
        /// </summary>
        public int? Back { get; set; }
    }
}
