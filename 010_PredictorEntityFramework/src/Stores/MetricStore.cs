/*
 * Looks up metrics in an Entity Framework context on top of a generic entity store keyed by
 * string. Id lookups pass the key through the lookup normalizer before the base predicate is
 * built, so a metric's name is its id. Group-scoped lookups first resolve the group through the
 * group store and throw NotFoundException when it is absent. They then query that group's metric
 * mappings, eagerly load each mapped metric, and map the mapping rows to model metrics with
 * AutoMapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Core.EntityFramework.Stores;
using Core.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Predictor.Models;
using Predictor.Stores;
using Shared.EntityFramework.Services;
using Shared.Models.Metrics;
using EntityMetricMapping = Predictor.EntityFramework.Entities.MetricMapping;

namespace Predictor.EntityFramework.Stores
{
    /// <summary>
    /// Provides a storage mechanism for metrics.
    /// </summary>
    public class MetricStore :
        GenericEntityStore<EntityFramework.Entities.Metric, string, Models.Metric, PredictorContext>, IMetricStore
    {
        #region Instance Variables

        /// <summary>
        /// Applied to every key in FindByIdPredicate, so a key only matches ids equal to its
        /// normalized form.
        /// </summary>
        private readonly ILookupNormalizer _normalizer;
        private readonly IGroupStore _groupStore;

        #endregion

        #region MetricStore()

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="context">The db context.</param>
        /// <param name="normalizer">The lookup normalizer.</param>
        /// <param name="groupStore">The group store.</param>
        /// <param name="mapper">The mapper instance.</param>
        /// <param name="loggerFactory">The optional logger factory.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="normalizer"/> is null.
        /// -or-
        /// <paramref name="groupStore"/> is null.
        /// </exception>
        public MetricStore(PredictorContext context, ILookupNormalizer normalizer, IGroupStore groupStore,
            IMapper mapper, ILoggerFactory? loggerFactory)
            : base(context, mapper, loggerFactory?.CreateLogger<MetricStore>())
        {
            _normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
            _groupStore = groupStore ?? throw new ArgumentNullException(nameof(groupStore));
        }

        #endregion

        #region Shadow Members

        /// <inheritdoc/>
        public Task<Models.Metric?> FindByNameAsync(string name, CancellationToken token = default)
        {
            ThrowIfDisposed();
            token.ThrowIfCancellationRequested();

            // Empty strings are rejected with ArgumentNullException as well, not only null.
            if (string.IsNullOrEmpty(name)) { throw new ArgumentNullException(nameof(name)); }

            // Names serve as ids here; normalization happens in the FindByIdPredicate override
            // rather than in this method.
            return FindByIdAsync(name, token);
        }

        /// <inheritdoc/>
        protected override System.Linq.Expressions.Expression<Func<EntityFramework.Entities.Metric, bool>>
            FindByIdPredicate(string otherKey)
        {
            // Both this method and FindByNameForGroupAsync build their metric filter through this
            // override, so they match keys the same way.
            string normalizedId = _normalizer.Normalize(otherKey);
            return base.FindByIdPredicate(normalizedId);
        }

        #endregion

        #region Implementation of IMetricStore

        /// <inheritdoc/>
        public async Task<IList<Models.Metric>> FindByGroupNameAsync(string groupName,
            CancellationToken token = default)
        {
            ThrowIfDisposed();
            token.ThrowIfCancellationRequested();

            if (string.IsNullOrEmpty(groupName)) { throw new ArgumentNullException(nameof(groupName)); }

            // An unknown group throws instead of yielding an empty list, so callers can tell a
            // missing group from a group with no metrics.
            Group? group = await _groupStore.FindByNameAsync(groupName, token);
            if (group is null) { throw new NotFoundException($"Group '{groupName}' was not found."); }

            // Every mapping row of the group is returned, whatever its Type, so a metric mapped to
            // the group under several types appears once per mapping. Include loads the metric so
            // the mapper can read it.
            var metricMappings = await Context
                .MetricMappings
                .Where(x => x.GroupId == group.Id)
                .Include(x => x.Metric)
                .ToListAsync(token);

            // The source items are mapping entities, not metric entities, so this relies on a
            // configured map from MetricMapping to the model metric.
            return Mapper.Map<List<Models.Metric>>(metricMappings);
        }

        /// <inheritdoc/>
        public async Task<Models.Metric?> FindByNameForGroupAsync(string metricName, string groupName,
            MetricType type = MetricType.NonNegotiable, CancellationToken token = default)
        {
            ThrowIfDisposed();
            token.ThrowIfCancellationRequested();

            if (string.IsNullOrEmpty(metricName)) { throw new ArgumentNullException(nameof(metricName)); }
            if (string.IsNullOrEmpty(groupName)) { throw new ArgumentNullException(nameof(groupName)); }

            Group? foundGroup = await _groupStore.FindByNameAsync(groupName, token);
            if (foundGroup is null) { throw new NotFoundException($"Group '{groupName}' was not found."); }

            // The join keeps only mappings whose metric id matches the normalized name.
            // SingleOrDefaultAsync yields null when none match and throws if more than one mapping
            // of this type links the group and metric.
            EntityMetricMapping? mappedMetric = await Context
                .MetricMappings
                .Where(x => x.GroupId == foundGroup.Id &&
                            x.Type == type)
                .Join(Context.Metrics.Where(FindByIdPredicate(metricName)), mm => mm.MetricId, m => m.Id,
                    (mm, m) => mm)
                .Include(x => x.Metric)
                .SingleOrDefaultAsync(token);

            // A null mapping maps to a null result, which is returned as "not found".
            return Mapper.Map<Models.Metric?>(mappedMetric);
        }

        #endregion
    }
}
