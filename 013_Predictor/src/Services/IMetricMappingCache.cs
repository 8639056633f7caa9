/*
 * Declares a cache of metric mappings that is loaded once through Initialize and then queried by
 * group name, metric name and an optional metric type.
 */
using Predictor.Models;
using Shared.Models.Metrics;
using System.Collections.Generic;

namespace Predictor.Services
{
    public interface IMetricMappingCache
    {
        /// <summary>
        /// The IsInitialized flag lets callers check whether this has already run before they
        /// query.
        /// </summary>
        void Initialize(IList<MetricMapping> mappings);

        MetricMapping GetMapping(string groupName, string metricName, MetricType type = default);

        bool IsInitialized { get; }
    }
}
