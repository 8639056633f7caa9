/*
 * Keeps metric mappings in memory, keyed by group name, metric name and metric type, after one
 * bulk load. Initialize builds the lookup from a list, and the injected comparer decides when two
 * keys match. GetMapping throws until Initialize has run. After that it returns the mapping for a
 * key, or null when there is none. IsInitialized lets callers load the cache lazily on first use.
 */
namespace Predictor.Services
{
    using Microsoft.Extensions.Logging;
    using Models;
    using Shared.Models.Metrics;
    using System.Collections.Generic;
    using System.Linq;
    using System.Diagnostics.CodeAnalysis;
    using System;

    public class MetricMappingCache : IMetricMappingCache
    {
        /// <summary>
        /// Stays null until Initialize runs, and IsInitialized reports exactly that.
        /// </summary>
        private Dictionary<Tuple<string, string, MetricType>, MetricMapping>? _metricRoutes;
        private readonly IEqualityComparer<Tuple<string, string, MetricType>> _comparer;
        private readonly ILogger<MetricMappingCache> _logger;

        public MetricMappingCache([NotNull] IEqualityComparer<Tuple<string, string, MetricType>> comparer, [NotNull] ILoggerFactory loggerFactory)
        {
            _comparer = comparer ?? throw new ArgumentNullException(nameof(comparer));
            _logger = loggerFactory?.CreateLogger<MetricMappingCache>() ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <inheritdoc />
        public void Initialize(IList<MetricMapping> mappings)
        {
            _logger.LogTrace($"Loading {mappings.Count} mappings.");

            // ToDictionary throws if two mappings give equal keys under the comparer, such as
            // names that differ only by case when the comparer ignores case. Calling this again
            // replaces the whole dictionary.
            _metricRoutes = mappings.ToDictionary(
                x => new Tuple<string, string, MetricType>(x.Group.Name, x.Metric.Name, x.Type),
                x => x,
                _comparer);
        }

        /// <inheritdoc />
        public MetricMapping? GetMapping(string groupName, string metricName, MetricType type = MetricType.Raw)
        {
            if (!IsInitialized) throw new InvalidOperationException("Cache must be initialized before use.");

            var key = new Tuple<string, string, MetricType>(groupName, metricName, type);

            // The key is matched through the comparer given to the dictionary, so lookups follow
            // its rules and not Tuple's default equality.
            if (!_metricRoutes!.ContainsKey(key))
            {
                _logger.LogDebug($"Mapping for metric '{metricName}', group '{groupName}', and type '{type}' was not found.");

                return null;
            }

            _logger.LogTrace($"Mapping for metric '{metricName}', group '{groupName}', and type '{type}' was found.");

            return _metricRoutes[key];
        }

        /// <inheritdoc />
        public bool IsInitialized => _metricRoutes != null;
    }
}
