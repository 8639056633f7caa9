/*
 * Serves hardware definitions from two sources and merges them by key. One source is base entities
 * (TEntity), held in a cache that is filled from the database on first use. The other is
 * user-defined entities (TUserEntity), read straight from the context. Reads build a merged list
 * in which a user-defined entry replaces the cached entry with an equal key (using the injected
 * comparer), then map it to TModel and filter in memory. Create, update and delete touch only
 * user-defined rows, reuse a stored key row found by the abstract InternalFindKey, and may drop
 * orphaned keys through CleanupKey. ReplaceAsync syncs the base entities with a full list and then
 * clears the cache.
 */
using System.Linq.Expressions;
using AutoMapper;
using Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Predictor.Models.Hardware;
using Predictor.Stores.Hardware;
using Core;
using Core.EntityFramework;
using Core.EntityFramework.Stores;
using Core.Exceptions;
using Core.Extensions;
using Predictor.EntityFramework.Configuration;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Hardware.Keys;
using Core.Models;

namespace Predictor.EntityFramework.Stores.Hardware;

/// <summary>
/// TEntity and TUserEntity both derive from TBaseDefinition, so the merged list and
/// FindByDiscoveredKeyQuery can hold either kind. Subclasses supply the key lookup and the
/// key-in-use check.
/// </summary>
public abstract class HardwareDefinitionStore<TModel, TModelDiscovered, TBaseDefinition, TEntity, TUserEntity, TKey, TContext> :
    BaseEntityStore<TContext>,
    IDefinitionStore<TModel, TModelDiscovered>
    where TModel : class, IModel<long>
    where TBaseDefinition : HardwareDefinition<TKey>
    where TEntity : class, TBaseDefinition
    where TUserEntity : class, TBaseDefinition
    where TKey : class, IDefinitionKey
    where TContext : PredictorContext
{
    /// <summary>
    /// Read once from the snapshot at construction; only CleanupDefinitionIds is used, by
    /// CleanupKey.
    /// </summary>
    private readonly StoreOptions _options;
    /// <summary>
    /// Decides key equality for every dictionary, for DistinctBy, and for change detection in
    /// UpdateAsync, so it must agree with how InternalFindKey matches keys.
    /// </summary>
    private readonly IEqualityComparer<TKey> _comparer;
    private readonly IHardwareCache<TKey, TEntity> _cache;
    
    protected HardwareDefinitionStore(TContext context,
        IMapper mapper,
        IEqualityComparer<TKey> comparer,
        IHardwareCache<TKey, TEntity> cache,
        IOptionsSnapshot<StoreOptions> optionsAccessor,
        ILogger logger) :
        base(context, mapper, logger)
    {
        if (optionsAccessor == null)
            throw new ArgumentNullException(nameof(optionsAccessor));

        _options = optionsAccessor.Value;
        _comparer = comparer ?? throw new ArgumentNullException(nameof(comparer));
        _cache = cache ?? throw new ArgumentNullException(nameof(cache));
    }

    /// <summary>
    /// Loads the cache lazily by blocking on ToListAsync when the cache has no keys. If the TEntity
    /// table is empty, the cache stays empty and every access queries the database again.
    /// </summary>
    protected IHardwareCache<TKey, TEntity> Cache
    {
        get
        {
            if (_cache.Keys.Any()) return _cache;

            _cache.Load(Context.Set<TEntity>()
                .Include(x => x.Key)
                .ToListAsync()
                .GetAwaiter().GetResult());

            return _cache;
        }
    }

    /// <summary>
    /// Same as FindAsync with no query: the full merged list, mapped to models.
    /// </summary>
    public virtual Task<IList<TModel>> GetAllAsync(CancellationToken cancellationToken = new())
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        return FindAsync(cancellationToken: cancellationToken);
    }

    /// <summary>
    /// The id is compared with KeyId, the id of the key row, not the definition row. If nothing
    /// matches, item is null and goes to the mapper as is.
    /// </summary>
    public async Task<TModel> FindByIdAsync(long id, CancellationToken cancellationToken = new())
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        var list  = await GetMergedListAsync(cancellationToken);
        var item = list.FirstOrDefault(x => x.KeyId == id);

        return Mapper.Map<TModel>(item);
    }

    public async Task<Result> CreateAsync(TModel model, CancellationToken cancellationToken = new())
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        if (model == null)
            throw new ArgumentNullException(nameof(model));

        var entity = Mapper
            .Map<TUserEntity>(model);

        try
        {
            // A key equal to entity.Key may already be stored. If another user definition uses it,
            // creation is refused. Otherwise the new row points at that key id and the navigation
            // is nulled, so no second key row is inserted.
            var existingKey = await InternalFindKey(entity.Key, cancellationToken);

            if (existingKey != null)
            {
                var existing = await Context.Set<TUserEntity>()
                    .AnyAsync(x => x.KeyId == existingKey.Id);

                if (existing) 
                    throw new AlreadyExistsException("Definition already exists.");

                entity.KeyId = existingKey.Id;
                entity.Key = null;
            }

            // With no stored key found, the entity keeps its mapped Key, and saving inserts the
            // key and the definition together.
            await Context.Set<TUserEntity>().AddAsync(entity, cancellationToken);
            await AutoSaveChangesAsync(cancellationToken);
        }
        catch (Exception exc)
        {
            // The AlreadyExistsException thrown above is caught here as well, so callers get a
            // failed Result rather than an exception.
            Logger.LogError("Unable to create definition.", exc);
            return Result.Failure(exc);
        }

        // Copies values set during saving, such as generated ids, back onto the caller's model.
        Mapper.Map(entity, model);

        return Result.Success;
    }

    /// <summary>
    /// Cache entries go in first, then user rows overwrite matching keys. For example, cache keys A
    /// and B with user keys B and C give A (base), B (user) and C (user). ToDictionary throws if
    /// two cached entries have keys the comparer calls equal.
    /// </summary>
    private async Task<List<TBaseDefinition>> GetMergedListAsync(CancellationToken cancellationToken = new())
    {
        // Source of truth should be Hardware file cache
        var baseDefs = Cache.Values
            .ToDictionary(x => x.Key, x => (TBaseDefinition)x
            , _comparer);

        // Read without tracking, so the returned user rows are detached from the context.
        var existing = await Context.Set<TUserEntity>()
            .AsNoTracking()
            .Include(x => x.Key)
            .ToListAsync(cancellationToken);

        foreach (var ent in existing)
        {
            baseDefs[ent.Key] = ent;
        }

        return baseDefs.Values.ToList();
    }
    
    /// <summary>
    /// The id is a KeyId, as in FindByIdAsync.
    /// </summary>
    public virtual async Task<Result> DeleteUserDefinedAsync(long id, CancellationToken cancellationToken = new())
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        var entity = await Context.Set<TUserEntity>()
            .Include(x => x.Key)
            .FirstOrDefaultAsync(x => x.KeyId == id, cancellationToken);

        if (entity == null)
        {
            Logger.LogDebug("Definition not found for deletion.");
            return Result.Failure(new NotFoundException($"Definition '{id}' not found."));
        }

        return await DeleteUserEntityAsync(entity, cancellationToken);
    }

    public virtual async Task<Result> DeleteUserDefinedAsync(TModel model, CancellationToken cancellationToken = new())
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        if (model == null)
            throw new ArgumentNullException(nameof(model));

        // The model is mapped only to get its key. The stored key is found first, then the user
        // row that points at it, and a miss at either step gives NotFound.
        var entity = Mapper.Map<TUserEntity>(model);
        var existingKey = await InternalFindKey(entity.Key, cancellationToken);

        if (existingKey == null)
        {
            Logger.LogDebug("Definition not found for deletion.");
            return Result.Failure(new NotFoundException("Definition not found."));
        }

        var userEnt = await Context.Set<TUserEntity>()
            .Include(x => x.Key)
            .FirstOrDefaultAsync(x => x.KeyId == existingKey.Id, cancellationToken);

        if (userEnt == null)
        {
            Logger.LogDebug("Definition not found for deletion.");
            return Result.Failure(new NotFoundException("Definition not found."));
        }

        return await DeleteUserEntityAsync(userEnt, cancellationToken);
    }
    
    /// <summary>
    /// Both callers load the entity with its Key included, which CleanupKey needs. Attaching a
    /// detached entity lets Remove mark it for deletion. If cleanup fails after the save, the
    /// delete is already stored but the result is a failure.
    /// </summary>
    protected async Task<Result> DeleteUserEntityAsync(TUserEntity entity,
        CancellationToken cancellationToken)
    {
        if (Context.Entry(entity).State == EntityState.Detached)
        {
            Context.Set<TUserEntity>().Attach(entity);
        }
            
        Context.Set<TUserEntity>().Remove(entity);
    
        try
        {
            await AutoSaveChangesAsync(cancellationToken);
            await CleanupKey(entity.Key, cancellationToken);
        }
        catch (Exception exc)
        {
            Logger.LogError("Unable to delete definition.", exc);
            return Result.Failure(exc);
        }
        
        return Result.Success;
    }

    /// <summary>
    /// Counts only user-defined rows in the database. The model filter is turned into an entity
    /// expression by the mapper, so it must be something that mapping can translate.
    /// </summary>
    public virtual Task<long> CountUserDefinedAsync(Expression<Func<TModel, bool>> filter = null,
        CancellationToken cancellationToken = new())
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        if (filter == null)
        {
            return Context.Set<TUserEntity>()
                .LongCountAsync(cancellationToken);
        }
            
        return Context.Set<TUserEntity>()
            .Include(x => x.Key)
            .LongCountAsync(Mapper.Map<Expression<Func<TUserEntity,bool>>>(filter), cancellationToken);
    }

    /// <summary>
    /// Counts the merged list in memory after mapping, so base and user definitions are both
    /// counted and the filter runs as compiled code.
    /// </summary>
    public virtual async Task<long> CountAsync(Expression<Func<TModel, bool>> filter = null,
        CancellationToken cancellationToken = new())
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();
        
        var list = await GetMergedListAsync(cancellationToken);
        var coll = Mapper.Map<List<TModel>>(list);
        return filter == null ? coll.LongCount() : coll.LongCount(filter.Compile());
    }

    /// <summary>
    /// The model's Id is compared with KeyId, so it is read as the key row's id.
    /// </summary>
    public virtual async Task<Result> UpdateAsync(TModel model, CancellationToken cancellationToken = new())
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        if (model == null)
            throw new ArgumentNullException(nameof(model));

        var entity = Mapper.Map<TUserEntity>(model);

        try
        {
            var existing = await Context.Set<TUserEntity>()
                .Include(x => x.Key)
                .FirstOrDefaultAsync(x => x.KeyId == model.Id, cancellationToken);

            if (existing == null)
            {
                var message =
                    $"User defined definition with id '{model.Id}' was not found.";
                Logger.LogError(message);
                return Result.Failure(new NotFoundException(message));
            }

            // The old key is kept before mapping overwrites the fields, so it can be cleaned up
            // after the save.
            var originalKey = existing.Key;
            // Compared before mapping, while existing still holds the stored key.
            var keyChanged = !_comparer.Equals(existing.Key, entity.Key);
            Mapper.Map(entity, existing);

            if (keyChanged)
            {
                // check to see if new key exists
                var newExistingKey = await InternalFindKey(entity.Key, cancellationToken);

                if (newExistingKey != null)
                {
                    var existingDef = await Context.Set<TUserEntity>().AnyAsync(x=>x.KeyId == newExistingKey.Id);
                    
                    if (existingDef)
                    {
                        Logger.LogError($"Unable to update definition '{model.Id}'.  Another definition with the new key already exists.");
                        throw new AlreadyExistsException("Definition with new key already exists.");
                    }

                    // The new key already exists and no other user definition uses it, so this row
                    // is pointed at the stored key row.
                    existing.Key = newExistingKey;
                    existing.KeyId = newExistingKey.Id;
                }
                else
                {
                    // With no matching stored key, a new key row is created from the model's key.
                    // Zeroing both ids keeps the old key's id from being reused, so the key is
                    // stored as a new row.
                    existing.KeyId = 0;
                    existing.Key = entity.Key;
                    existing.Key.Id = 0;
                }
            }
                
            // Saved before cleanup, so the old key no longer counts as used by this row when
            // IsKeyInUse checks it.
            await AutoSaveChangesAsync(cancellationToken);

            if (keyChanged)
            {
                await CleanupKey(originalKey, cancellationToken);
            }

            Mapper.Map(existing, model);
        }
        catch (Exception exc)
        {
            Logger.LogError("Unable to update definition.", exc);
            return Result.Failure(exc);
        }

        return Result.Success;
    }
    
    /// <summary>
    /// The query runs over the mapped in-memory list through AsQueryable, not in the database. For
    /// example, q =&gt; q.Where(x =&gt; x.Id &gt; 5) filters after every definition has been loaded
    /// and mapped.
    /// </summary>
    public async Task<IList<TModel>> FindAsync(Expression<Func<IQueryable<TModel>, IQueryable<TModel>>> query = null, CancellationToken cancellationToken = new())
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        var list = await GetMergedListAsync(cancellationToken);
        var coll = Mapper.Map<IList<TModel>>(list);

        if (query != null)
        {
            coll = query.Compile()(coll.AsQueryable()).ToList();
        }

        return coll;
    }

    /// <summary>
    /// Queries the TBaseDefinition set, so rows of both kinds can match on name and platform.
    /// Overriding lets a subclass narrow the match.
    /// </summary>
    protected virtual IQueryable<TBaseDefinition>FindByDiscoveredKeyQuery(TKey discoveredKey)
    {
        return Context.Set<TBaseDefinition>()
            .Include(x => x.Key)
            .Where(x => x.Key.Name == discoveredKey.Name
                        && x.Key.Platform == discoveredKey.Platform);
    }

    public async Task<TModel> FindByDiscoveredTypeAsync(TModelDiscovered discovered,
        PlatformType platform,
        CancellationToken cancellationToken = new())
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        if (discovered == null)
            throw new ArgumentNullException(nameof(discovered));

        // The key's Platform is set from the argument, not from the discovered object.
        var discoveredKey = Mapper.Map<TKey>(discovered);
        discoveredKey.Platform = platform;

        var results = await FindByDiscoveredKeyQuery(discoveredKey)
            .ToListAsync(cancellationToken);

        // With no platform-specific match, falls back to definitions registered for
        // PlatformType.All.
        if (!results.Any() && platform != PlatformType.All)
        {
            discoveredKey.Platform = PlatformType.All;

            results = await FindByDiscoveredKeyQuery(discoveredKey)
                .ToListAsync(cancellationToken);
        }

        // A user-defined match wins over a base one; with no results, def is null.
        var def = results.FirstOrDefault(x => x.IsUserDefined) ?? results.FirstOrDefault();
           
        return Mapper.Map<TModel>(def);
    }
    
    /// <summary>
    /// Callers treat a null result as meaning no stored key is equal to the given one; otherwise
    /// they use its Id and assign it as a navigation.
    /// </summary>
    protected abstract Task<TKey> InternalFindKey(TKey entity, CancellationToken cancellationToken = new CancellationToken());
    
    protected abstract Task<bool> IsKeyInUse(long keyId, CancellationToken cancellationToken = new());

    /// <summary>
    /// The key is removed only when the option is enabled and IsKeyInUse reports it unused. The
    /// removal is saved on its own, after the caller's save.
    /// </summary>
    protected virtual async Task CleanupKey(TKey key, CancellationToken cancellationToken)
    {
        var cleanup = _options.CleanupDefinitionIds;

        if (cleanup) cleanup = !await IsKeyInUse(key.Id, cancellationToken);

        if (cleanup)
        {
            Context.Set<TKey>().Remove(key);
            await AutoSaveChangesAsync(cancellationToken);
        }
    }
    
    public async Task<Result> ReplaceAsync(IList<TModel> models, CancellationToken cancellationToken = new())
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        if (models == null)
            throw new ArgumentNullException(nameof(models));

        // The incoming models replace the whole set of base definitions. Rows missing from the
        // list are deleted, and user-defined rows are not touched.
        var enities = Mapper.Map<IList<TEntity>>(models);

        try
        {
            var totalCount = enities.Count;

            // remove dups
            enities = enities.DistinctBy(x => x.Key, _comparer).ToList();

            if (totalCount > enities.Count)
            {
                Logger.LogDebug($"{totalCount - enities.Count} duplicates removed.");
            }

            var updated = 0;
            var added = 0;
            var removed = 0;

            // Tracked base rows indexed by key; entries still here after the loop are the ones to
            // delete. ToDictionaryAsync throws if two rows have equal keys.
            var existing = await Context.Set<TEntity>()
                .Include(x => x.Key)
                .ToDictionaryAsync(x => x.Key, x=>x, _comparer, cancellationToken);

            // All stored key rows, each mapped to itself, so a new definition can reuse a key row
            // that exists without a base definition.
            var ids = await Context.Set<TKey>()
                .ToDictionaryAsync(x => x, x => x, _comparer, cancellationToken);

            foreach (var ent in enities)
            {
                // A matched row is removed from existing, so it will not be deleted below.
                if (existing.TryGetValue(ent.Key, out var dbEnt))
                {
                    // update
                    Mapper.Map(ent, dbEnt);
                    Context.Set<TEntity>().Update(dbEnt);

                    // mark as {updated}
                    existing.Remove(ent.Key);
                    updated++;
                    continue;
                }

                var existingId = ids.GetValueOrDefault(ent.Key);

                if (existingId != null)
                {
                    // The key row is reused by id and the navigation cleared, so saving does not
                    // insert a duplicate key.
                    ent.Key = default;
                    ent.KeyId = existingId.Id;
                }
                    
                await Context.Set<TEntity>().AddAsync(ent, cancellationToken);
                added++;
            }

            // remove
            foreach (var remove in existing)
            {
                Context.Set<TEntity>().Remove(remove.Value);
                removed++;
            }

            try
            {
                // A failed save returns here. The outer catch covers failures from mapping and the
                // queries above.
                await AutoSaveChangesAsync(cancellationToken);
            }
            catch (Exception exc)
            {
                Logger.LogError("Unable to create definition.", exc);
                return Result.Failure(exc);
            }

            Logger.LogDebug($"Updated {updated} definitions, added {added} definitions, and removed {removed} definitions.");

            // clear the cache
            _cache.Clear();
        }
        catch (Exception exc)
        {
            Logger.LogError("Unable to create definition.", exc);
            return Result.Failure(exc);
        }

        return Result.Success;
    }
}
