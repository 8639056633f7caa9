/*
 * Adds key-based lookup, update and delete on top of the base entity store. Every id match goes
 * through FindByIdPredicate, so overriding it changes how all of these operations find an entity.
 * Each public method checks for cancellation and disposal before it queries DbSet. Entities and
 * models are converted with the injected mapper. A missing id gives a NotFoundException failure
 * result rather than a thrown exception.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Core.EntityFramework.Entities;
using Core.Exceptions;
using Core.Extensions;
using Core.Models;
using Core.Stores;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Core.EntityFramework.Stores;

public abstract class GenericEntityStore<TEntity, TKey, TModel, TContext> :
    GenericEntityStore<TEntity, TModel, TContext>, IGenericStore<TKey, TModel>
    where TEntity : GenericEntity<TKey>
    where TKey : IEquatable<TKey>
    where TModel : class, IModel<TKey>
    where TContext : DbContext
{
    protected GenericEntityStore(TContext context, IMapper mapper, ILogger logger,
        params Expression<Func<TEntity, object>>[] defaultIncludes) : base(context, mapper, logger, defaultIncludes)
    {
    }

    /// <summary>
    /// Used as the filter of each keyed FirstOrDefaultAsync query here, so an override must remain
    /// an expression the EF query provider can translate.
    /// </summary>
    protected virtual Expression<Func<TEntity, bool>> FindByIdPredicate(TKey otherKey)
    {
        return x => x.Id.Equals(otherKey);
    }

    /// <inheritdoc />
    public virtual async Task<Result> DeleteAsync(TKey id, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        // Unlike FindByIdAsync, this lookup skips the default includes, because only the entity
        // itself is needed for deletion.
        var entity = await DbSet.FirstOrDefaultAsync(FindByIdPredicate(id), cancellationToken);
        if (entity != null)
        {
            Result result = await DeleteEntityAsync(entity, cancellationToken);
            return result;
        }

        Logger.LogDebug($"Entity with id '{id}' not found for deletion.");
        return Result.Failure(new NotFoundException($"Entity with id '{id}' not found."));
    }

    /// <inheritdoc />
    public virtual async Task<TModel> FindByIdAsync(TKey id, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        // The default includes are applied before the lookup so that related data is loaded before
        // the entity is mapped.
        var entity = await ApplyDefaultIncludes(DbSet).FirstOrDefaultAsync(FindByIdPredicate(id), cancellationToken);
        return Mapper.Map<TModel>(entity);
    }

    /// <inheritdoc />
    public virtual async Task<Result> UpdateAsync(TModel model, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ThrowIfDisposed();

        if (model == null)
            throw new ArgumentNullException(nameof(model));

        // Get existing entity
        var entity = await DbSet.FirstOrDefaultAsync(FindByIdPredicate(model.Id), cancellationToken);

        if (entity != null)
            Mapper.Map(model, entity);
        else
        {
            var msg = $"Entity with id '{model.Id}' Not Found.";
            Logger.LogError(msg);
            return Result.Failure(new NotFoundException(msg));
        }

        // Persist
        try
        {
            await AutoSaveChangesAsync(cancellationToken);
        }
        catch (Exception e)
        {
            Logger.LogError("Unable to update entity.", e);
            return Result.Failure(e);
        }

        // load changes from the database;
        Mapper.Map(entity, model);
        return Result.Success;
    }

    /// <inheritdoc />
    protected override Task<TEntity> InternalFindByEntity(TEntity entity, CancellationToken cancellationToken = default)
    {
        Expression<Func<TEntity, bool>> exp = FindByIdPredicate(entity.Id);

        // A default key, such as 0 for int or null for a reference key, means the entity has no id
        // yet, so matching falls back to the base lookup.
        return entity.Id != null && !entity.Id.Equals(default(TKey))
            ? DbSet.FirstOrDefaultAsync(exp, cancellationToken)
            : base.InternalFindByEntity(entity, cancellationToken);
    }
}
