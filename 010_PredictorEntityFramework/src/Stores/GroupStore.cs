/*
 * Persists groups keyed by a string id, where a lookup by name is a lookup by id. FindByNameAsync
 * checks its input and forwards the name to the base FindByIdAsync. The overridden
 * FindByIdPredicate runs the key through the injected ILookupNormalizer before building the base
 * predicate, so that predicate receives the normalized form rather than the raw key.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.Extensions.Logging;
using Core.EntityFramework.Stores;
using Shared.EntityFramework.Services;
using Predictor.EntityFramework.Entities;
using Predictor.Models;
using Predictor.Stores;
using JetBrains.Annotations;

namespace Predictor.EntityFramework.Stores
{
    /// <summary>
    ///     Creates a new instance of a persistence store for groups.
    /// </summary>
    // ReSharper disable once UnusedMember.Global
    public class GroupStore : GenericEntityStore<Entities.Group, string, Models.Group, PredictorContext>, IGroupStore
    {
        private readonly ILookupNormalizer _normalizer;
        
        /// <summary>
        ///     Constructs a new instance of <see cref="GroupStore" />.
        /// </summary>
        /// <param name="context">The <see cref="DbContext" />.</param>
        /// <param name="normalizer">The <see cref="ILookupNormalizer" />.</param>
        public GroupStore(PredictorContext context, ILookupNormalizer normalizer, IMapper mapper, ILoggerFactory loggerFactory) : base(context, mapper, loggerFactory?.CreateLogger<GroupStore>())
        {
            // The normalizer is rejected up front because FindByIdPredicate calls Normalize on it
            // for every predicate it builds.
            _normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        }

        public Task<Models.Group> FindByNameAsync(string name, CancellationToken token = default)
        {
            base.ThrowIfDisposed();
            token.ThrowIfCancellationRequested();
            // Both null and "" raise ArgumentNullException, so an empty name never reaches the id
            // lookup.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            return FindByIdAsync(name, token);
        }
        
      
        #region C# binding hack
        /// <inheritdoc />
        protected override Expression<Func<Entities.Group, bool>> FindByIdPredicate(string otherKey)
        {
            // Two spellings that the normalizer maps to the same value produce the same predicate.
            var normalizedName = _normalizer.Normalize(otherKey);
            return base.FindByIdPredicate(normalizedName);
        }
        #endregion
    }
}
