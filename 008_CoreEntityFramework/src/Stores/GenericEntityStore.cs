using AutoMapper;
using Core.Exceptions;
using Core.Extensions;
using Core.Stores;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Core.EntityFramework.Stores;

/// <summary>
/// Represent a store/repository for a <typeparamref name="TModel"/> to store in a persistence store.
/// </summary>
/// <typeparam name="TEntity">Some entity</typeparam>
/// <typeparam name="TModel">Some model of <typeparamref name="TEntity"/></typeparam>
/// <typeparam name="TContext">Database context type for database operations.</typeparam>
public abstract class GenericEntityStore<TEntity, TModel, TContext>
        : BaseEntityStore<TContext>, IGenericEntityStore<TModel>
    where TEntity : class
    where TModel : class
    where TContext : DbContext
{
    /// <summary>
    /// Initialize new instance of <see cref="GenericEntityStore{TEntity, TModel, TContext}"/>
    /// </summary>
    /// <param name="context">Database context for database operation</param>
    /// <param name="mapper"><see cref="IMapper"/> mapper that used in this store</param>
    /// <param name="logger">Logging purpose of this identity process.</param>
    /// <param name="defaultIncludes">Is there a default includes for each query selections.</param>
    protected GenericEntityStore(
        TContext context,
        IMapper mapper,
        ILogger logger,
        params Expression<Func<TEntity, object>>[] defaultIncludes)
        : base(context, mapper, logger)
    {
        // With no default includes passed, this is an empty array and ApplyDefaultIncludes returns
        // the query unchanged.
        DefaultIncludeProperties = defaultIncludes;
    }

    /// <summary>
    /// Apply default includes on available query.
    /// </summary>
    /// <param name="query"></param>
    /// <returns></returns>
    protected virtual IQueryable<TEntity> ApplyDefaultIncludes(IQueryable<TEntity> query)
    {
        // Each include is chained onto the query in array order.
        return DefaultIncludeProperties.Aggregate(query, (current, includeProperty) => current
            .Include(includeProperty));
    }

    /// <response code="201">Returns the newly created item</response>
    public virtual async Task<Result> CreateAsync(TModel model, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        if (model is null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        var entity = Mapper.Map<TEntity>(model);

        try
        {
            // A match found here aborts the insert; the exception thrown below is caught and
            // returned as a failed Result, not rethrown.
            var existed = await InternalFindByEntity(entity, cancellationToken);
            if (existed is not null)
            {
                throw new AlreadyExistsException("Entity already exists.");
            }

            DbSet.Add(entity);
            await AutoSaveChangesAsync(cancellationToken);
        }
        catch (Exception exception)
        {
            // Duplicate, query and save errors all become a failed Result; only a null model,
            // cancellation or disposal throw to the caller.
            Logger.LogError("Unable to create entity.", exception);
            return Result.Failure(exception);
        }

        // Copies the entity back onto the caller's model, so values assigned to the entity during
        // the save reach the caller.
        Mapper.Map(entity, model);
        return Result.Success;
    }

    /// <response code="200">Deleting and returns the selected item</response>
    /// <response code="404">Item you're looking not found</response>
    public virtual async Task<Result> DeleteAsync(TModel model, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        if (model is null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        var entity = Mapper.Map<TEntity>(model);

        // Unlike CreateAsync, this lookup is outside any try block, so a query exception reaches
        // the caller instead of becoming a failed Result.
        var find = await InternalFindByEntity(entity, cancellationToken);

        if (find is null)
        {
            Logger.LogDebug("Entity not found for deletion.");
            return Result.Failure(new NotFoundException("Entity not found."));
        }

        return await DeleteEntityAsync(find, cancellationToken);
    }

    /// <summary>
    /// Do find specific entity by entity data given.
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    protected virtual Task<TEntity> InternalFindByEntity(TEntity entity, CancellationToken cancellationToken = default)
    {
        // SingleOrDefaultAsync throws when more than one row matches; in CreateAsync that surfaces
        // as a failed Result.
        return DbSet.SingleOrDefaultAsync(x => x == entity, cancellationToken);
    }

    /// <summary>
    /// Delete specific entity.
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="cancellationToken"></param>
    protected virtual async Task<Result> DeleteEntityAsync(TEntity entity, CancellationToken cancellationToken)
    {
        try
        {
            // A detached entity is attached first, so the context tracks it before Remove marks it
            // for deletion.
            if (Context.Entry(entity).State == EntityState.Detached)
            {
                DbSet.Attach(entity);
            }

            DbSet.Remove(entity);
            await AutoSaveChangesAsync(cancellationToken);
        }
        catch (Exception exception)
        {
            Logger.LogError("Unable to delete entity.", exception);
            return Result.Failure(exception);
        }

        return Result.Success;
    }

    /// <response code="200">Returns all array items</response>
    /// <response code="404">Sorry, no items were found.</response>
    public virtual Task<IList<TModel>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        // Resolves to the token-first overload with no query and no extra includes, so only the
        // default includes are loaded.
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        return FindAsync(cancellationToken);
    }

    /// <summary>
    /// Gets the <see cref="DbSet{TEntity}"/>.
    /// </summary>
    protected virtual DbSet<TEntity> DbSet => Context.Set<TEntity>();

    /// <summary>
    /// Get the <see cref="DefaultIncludeProperties"/>
    /// </summary>
    protected virtual Expression<Func<TEntity, object>>[] DefaultIncludeProperties { get; }

    /// <summary>
    /// Find the specific data in store.
    /// </summary>
    /// <param name="query"></param>
    /// <returns></returns>
    public virtual Task<IList<TModel>> FindAsync(Expression<Func<IQueryable<TModel>, IQueryable<TModel>>>? query = null, CancellationToken cancellationToken = default)
    {
        // An empty include array means only the default includes apply.
        return FindAsync(cancellationToken, query, Array.Empty<Expression<Func<TModel, object>>>());
    }

    /// <summary>
    /// Find the specific data in store.
    /// </summary>
    /// <param name="query"></param>
    /// <param name="includes"></param>
    /// <returns></returns>
    public virtual Task<IList<TModel>> FindAsync(
            Expression<Func<IQueryable<TModel>, IQueryable<TModel>>>? query = null,
            params Expression<Func<TModel, object>>[] includes)
    {
        // The default token can never be cancelled.
        return FindAsync(default, query, includes);
    }

    /// <summary>
    /// Find a data in store with specific includes needed.
    /// </summary>
    /// <param name="query"></param>
    /// <param name="includes"></param>
    /// <returns></returns>
    public virtual async Task<IList<TModel>> FindAsync(CancellationToken cancellationToken, Expression<Func<IQueryable<TModel>, IQueryable<TModel>>>? query = null, params Expression<Func<TModel, object>>[] includes)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        // The model-level query is mapped to an entity-level expression, compiled and applied to
        // DbSet; the result is still a query, so nothing runs yet.
        IQueryable<TEntity> queryable = query is null
            ? DbSet
            : Mapper.Map<Expression<Func<IQueryable<TEntity>, IQueryable<TEntity>>>>(query).Compile()(DbSet);

        // Requested includes are mapped to entity form; entries that Except treats as equal to a
        // default include are dropped, since defaults are added below.
        var cleanIncludes = Mapper.Map<IEnumerable<Expression<Func<TEntity, object>>>>(includes)
            .Except(DefaultIncludeProperties);

        // Include a default includes.
        queryable = ApplyDefaultIncludes(queryable);

        // Include specified.
        queryable = cleanIncludes.Aggregate(queryable, (current, includeProperty) => current
            .Include(includeProperty));

        // The query is sent to the database only here, after filtering and all includes are
        // composed.
        var models = await queryable.ToListAsync(cancellationToken);

        // Entities are mapped to models after loading; no matching rows gives an empty list.
        return Mapper.Map<List<TModel>>(models);
    }

    /// <summary>
    /// Find a total item count in this store.
    /// </summary>
    /// <param name="filter"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    /// <response code="200">Counting all items in this store.</response>
    /// <response code="400">If filter error bad request</response>
    public virtual async Task<long> CountAsync(Expression<Func<TModel, bool>> filter = null, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        // A null filter counts every row; otherwise the filter is mapped to an entity expression
        // and counted in the database. The int count is widened to long.
        return filter is null
            ? await DbSet.CountAsync(cancellationToken)
            : await DbSet.CountAsync(Mapper.Map<Expression<Func<TEntity, bool>>>(filter), cancellationToken);
    }
}
