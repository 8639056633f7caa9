using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Core.EntityFramework.Stores;
using Core.Extensions;
using Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Shared.EntityFramework.Services;
using Shared.Stores;
using Entity = Shared.EntityFramework.Entities;
using Model = Shared.Models;

namespace Shared.EntityFramework.Stores
{
    /// <summary>
    /// Provides an implementation of a system store that uses Entity Framework behind the scenes.
    /// </summary>
    /// <seealso cref="GenericEntityStore{Entity.System, TKey, System, SharedContext}" />
    /// <seealso cref="ISystemStore" />
    public class SystemStore : GenericEntityStore<Entity.System, string, Model.System, SharedContext>, ISystemStore
    {
        /// <summary>
        /// Gets the <see cref="ILookupNormalizer"/> object to use.
        /// </summary>
        /// <value>
        /// The normalizer object to use for normalization purposes.
        /// </value>
        protected readonly ILookupNormalizer Normalizer;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemStore"/> class.
        /// </summary>
        /// <param name="context">The <see cref="SharedContext"/> to use in communicating with the persistence layer.</param>
        /// <param name="mapper">The <see cref="IMapper"/> object to use in mapping entity objects.</param>
        /// <param name="normalizer">The <see cref="ILookupNormalizer"/> object to use.</param>
        /// <param name="loggerFactory">The possible <see cref="ILoggerFactory"/> that would be used to instantiate a type specific <see cref="ILogger"/> objected.</param>
        /// <exception cref="ArgumentNullException">context</exception>
        public SystemStore(SharedContext context, IMapper mapper, ILookupNormalizer normalizer, ILoggerFactory loggerFactory)
            : base(context, mapper, loggerFactory?.CreateLogger<SystemStore>(), x => x.VirtualTypes)
        {
            Normalizer = normalizer ?? throw new ArgumentNullException(nameof(normalizer));
        }

        /// <summary>
        /// Generates a lambda expression used to find a system by its ID.
        /// </summary>
        /// <param name="otherKey">The key of the system to find.</param>
        /// <returns>
        /// A lambda expression that can be used to find a system by its ID.
        /// </returns>
        protected override Expression<Func<Entity.System, bool>> FindByIdPredicate(string otherKey) => x => x.Id.Equals(otherKey);

        /// <summary>
        /// Creates or updates the specified system within the database.
        /// </summary>
        /// <param name="model">The <see cref="Model.System"/> to create or update.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used to request the operation termination.</param>
        /// <returns>
        /// A <see cref="Core.Result" /> signifying success or failure
        /// </returns>
        /// <exception cref="ArgumentNullException">models</exception>
        /// <exception cref="System.OperationCanceledException">If the operation is cancelled due to a request.</exception>
        public async Task<Core.Result> CreateOrUpdateAsync(Model.System model, CancellationToken cancellationToken = default)
        {
            // These checks sit outside the try block, so disposal, cancellation and a null model
            // surface as exceptions rather than as a Failure result.
            ThrowIfDisposed();
            cancellationToken.ThrowIfCancellationRequested();

            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            var mappedEntity = Mapper.Map<Entity.System>(model);

            try
            {
                // An existing system is matched by NormalizedName, not by Id. The default includes
                // load VirtualTypes so the comparison below sees the stored set.
                var result = await ApplyDefaultIncludes(Context.Systems).FirstOrDefaultAsync(x => x.NormalizedName.Equals(mappedEntity.NormalizedName), cancellationToken);

                if (result == null)
                {
                    await DbSet.AddAsync(mappedEntity, cancellationToken);
                    await AutoSaveChangesAsync(cancellationToken);

                    Logger.LogDebug($"System '{model.Name}' created successfully.");

                    // The entity is mapped back so the caller's model picks up the values set when
                    // it was added.
                    Mapper.Map(mappedEntity, model);

                    return Core.Result.Success;
                }

                // Values are copied onto the tracked entity rather than attaching the mapped one,
                // so the stored Id and tracking state are kept.
                result.LastModified = mappedEntity.LastModified;
                result.Name = mappedEntity.Name;
                result.NormalizedName = mappedEntity.NormalizedName;
                result.Type = mappedEntity.Type;
                result.Platform = mappedEntity.Platform;
                result.CapacityPlansSupported = mappedEntity.CapacityPlansSupported;
                result.PerformanceMonitorSupported = mappedEntity.PerformanceMonitorSupported;

                // Both differences are taken and copied with ToList before the collection is
                // changed. GetMissingTypes can return the stored collection itself, and removing
                // from it while enumerating it would throw.
                var typesToRemove = GetMissingTypes(result.VirtualTypes, mappedEntity.VirtualTypes).ToList();

                // Types are compared by VirtualType only. For example, stored {A, B} and incoming
                // {B, C} remove A and add C. A null incoming collection removes every stored type.
                var typesToAdd = GetMissingTypes(mappedEntity.VirtualTypes, result.VirtualTypes).ToList();
                foreach (var type in typesToRemove)
                {
                    result.VirtualTypes.Remove(type);
                }

                typesToAdd.ForEach(x =>
                {
                    // New type rows are tied to the stored system's Id, because the mapped entity
                    // is never added in this branch.
                    x.SystemId = result.Id;
                    result.VirtualTypes.Add(x);
                });

                result.SecondaryId = mappedEntity.SecondaryId;

                await AutoSaveChangesAsync(cancellationToken);

                Logger.LogDebug($"System '{model.Name}' updated successfully.");

                Mapper.Map(result, model);

                return Core.Result.Success;
            }
            catch (Exception ex)
            {
                Logger.LogError($"Unable to create or update system '{model.Name}'.", ex);

                return Core.Result.Failure(ex);
            }
        }

        /// <summary>
        /// Gets the missing types (virtual types) found when compared to another (virtual types). Items in the first list that are not in the second.
        /// </summary>
        /// <param name="virtualTypes">The list of original (virtual types) to check against.</param>
        /// <param name="otherTypes">The list of other (virtual types) to check against the original.</param>
        /// <returns>
        /// A list of (virtual types) found that are not mapped to the system.
        /// </returns>
        private ICollection<Entity.SystemVirtualType> GetMissingTypes(ICollection<Entity.SystemVirtualType> virtualTypes, ICollection<Entity.SystemVirtualType> otherTypes)
        {
            if (virtualTypes == null)
            {
                return new List<Entity.SystemVirtualType>();
            }

            if (otherTypes == null)
            {
                return virtualTypes;
            }

            // ExceptBy uses set semantics on the key, so duplicate VirtualType values in the first
            // list come back only once.
            return virtualTypes.ExceptBy(otherTypes, x => x.VirtualType).ToList();
        }

        /// <summary>
        /// Creates or updates the specified systems within the database.
        /// </summary>
        /// <param name="models">The <see cref="Model.System"/> objects to create or update.</param>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that can be used to request the operation termination.</param>
        /// <returns>
        /// A <see cref="Core.Result" /> signifying success or failure.
        /// </returns>
        /// <exception cref="ArgumentNullException">models</exception>
        /// <exception cref="System.OperationCanceledException">If the operation is cancelled due to a request.</exception>
        /// <exception cref="Core.Exceptions.ConcurrentOperationException">If the operation is unable to complete due to a concurrent database operation happening at the same time.</exception>
        public async Task<Core.Result> CreateOrUpdateAsync(IEnumerable<Model.System> models, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            cancellationToken.ThrowIfCancellationRequested();

            if (models == null)
            {
                throw new ArgumentNullException(nameof(models));
            }

            // Each single-system call below runs its AutoSaveChangesAsync with saving switched
            // off, so all creates and updates are written together by the one save after the loop.
            var previousValue = AutoSaveChanges;
            AutoSaveChanges = false;

            var results = new List<Core.Result>();
            try
            {
                foreach (var x in models)
                {
                    results.Add(await CreateOrUpdateAsync(x, cancellationToken));
                }
            }
            finally
            {
                // The caller's setting is restored before the final save, so that save only
                // happens when auto-save was on to begin with.
                AutoSaveChanges = previousValue;
            }

            try
            {
                await AutoSaveChangesAsync(cancellationToken);

                // A failed item does not stop the loop, so changes from the items that succeeded
                // are still saved above even when some items failed.
                var failures = results.Where(x => !x.Succeeded).ToArray();

                if (!failures.Any())
                {
                    return Core.Result.Success;
                }

                Logger.LogError("Unable to create or update all systems.");

                return Core.Result.Failure(failures.SelectMany(x => x.Errors).ToArray());
            }
            catch (Exception ex)
            {
                Logger.LogError("Unable to bulk create or update systems.", ex);

                return Core.Result.Failure(ex);
            }
        }

        /// <summary>
        /// Asynchronously retrieves the systems with the specified names from the database.
        /// </summary>
        /// <param name="systemNames">Names of the systems to retrieve.</param>
        /// <param name="cancellationToken">An optional cancellation token that can be triggered to terminate the asynchronous operation.</param>
        /// <returns>
        /// A <see cref="Task" /> to represent the asynchronous operation where the task result contains a list of systems if one is found; otherwise <f>null</f>.
        /// </returns>
        /// <exception cref="ArgumentNullException">systemNames</exception>
        /// <exception cref="OperationCanceledException">If the operation is cancelled due to a request.</exception>
        public async Task<IList<Model.System>> FindByNamesAsync(IEnumerable<string> systemNames, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            cancellationToken.ThrowIfCancellationRequested();

            if (systemNames == null)
            {
                throw new ArgumentNullException(nameof(systemNames));
            }

            // Names go through the same normalizer as the stored NormalizedName. An empty list
            // yields an empty result.
            var normalizedNames = systemNames.Select(x => Normalizer.Normalize(x)).ToArray();

            // This query reads DbSet directly without the default includes, so VirtualTypes are
            // not loaded here.
            var result = await DbSet.Where(x => normalizedNames.Contains(x.NormalizedName)).ToListAsync(cancellationToken);

            return Mapper.Map<List<Model.System>>(result);
        }
    }
}
