using Shared.Models.Metrics;

namespace Shared.Services.Constraints
{
    /// <summary>
    /// Adds metric selection to the base query. TopN and BottomN are nullable, and null means the
    /// value was not given.
    /// </summary>
    public class GetMetricDataConstraints : GetMetricConstraints
    {
        /// <summary>
        /// The id of the daya source in question.
        /// </summary>
        public string GroupName { get; set; }
        public string MetricName { get; set; }

        /// <summary>
        /// The type of metric being retrieved.
        /// </summary>
        public MetricType MetricType { get; set; }

        /// <summary>
        /// The number of results to return from a set
        /// </summary>
        public int? TopN { get; set; }

        /// <summary>
        /// The number of results to return from bottom of set
        /// </summary>
        public int? BottomN { get; set; }
    }
}
