namespace Predictor.Services
{
    using Core;
    using Microsoft.Extensions.Logging;
    using Models;
    using Shared.Models.Metrics;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;
    using Stores;

    /// <summary>
    /// Provides services for querying metric mappings.
    /// </summary>
    public class MetricMappingService : IMetricMappingService
    {
        /// <summary>
        /// The metric mapping store.
        /// </summary>
        private readonly IMetricMappingStore _store;

        /// <summary>
        /// Filled lazily by the first lookup and shared by later calls.
        /// </summary>
        private readonly IMetricMappingCache _cache;

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly ILogger<MetricMappingService> _logger;

        /// <summary>
        /// Creates a new instance of the <see cref="MetricMappingService"/> class.
        /// </summary>
        /// <param name="store">The metric mapping store.</param>
        /// <param name="cache">The metric mapping cache.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <exception cref="ArgumentNullException">
        /// <para>Parameter 'store' is <c>null</c>.</para>
        /// <para>- or - </para>
        /// <para>Parameter 'cache' is <c>null</c>.</para>
        /// <para>- or - </para>
        /// <para>Parameter 'loggerFactory' is <c>null</c>.</para>
        /// </exception>
        public MetricMappingService(IMetricMappingStore store, [NotNull] IMetricMappingCache cache, ILoggerFactory loggerFactory)
        {
            _store = store ?? throw new ArgumentNullException(nameof(store));
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
            _logger = loggerFactory?.CreateLogger<MetricMappingService>() ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <inheritdoc />
        public async Task<MetricMapping?> FindMappingAsync(string groupName, string metricName, MetricType type = MetricType.Raw)
        {
            _logger.LogTrace($"Finding mapping for metric '{metricName}', group '{groupName}', and type '{type}'.");

            // Empty names throw ArgumentNullException as well.
            if (string.IsNullOrEmpty(groupName)) throw new ArgumentNullException(nameof(groupName));
            if (string.IsNullOrEmpty(metricName)) throw new ArgumentNullException(nameof(metricName));

            // No lock is taken, so concurrent first calls may each load from the store and
            // initialize the cache; the last one wins.
            if (!_cache.IsInitialized)
            {
                try
                {
                    var mappings = await _store.GetAllAsync();

                    _cache.Initialize(mappings);
                }
                catch (Exception ex)
                {
                    _logger.LogError("Failed to load metric mappings.", ex);

                    // After a failed load the cache stays uninitialized, so this lookup returns
                    // null and the next lookup tries the store again.
                    return null;
                }
            }

            return _cache.GetMapping(groupName, metricName, type);
        }
    }
}
