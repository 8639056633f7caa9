/*
 * Declares asynchronous model stores: a base one to query, list, create, delete and count, and a
 * keyed one that adds lookup, delete and update by id.
 */
using Core.Models;
using System.Linq.Expressions;

namespace Core.Stores;

public interface IGenericStore<TModel> : IBaseStore
{
    /// <summary>
    /// The query shapes an IQueryable, so callers can compose Where, OrderBy or paging before
    /// results are fetched.
    /// </summary>
    Task<IList<TModel>> FindAsync(Expression<Func<IQueryable<TModel>, IQueryable<TModel>>>? query = null, 
                                  CancellationToken cancellationToken = default);
    
    Task<IList<TModel>> GetAllAsync(CancellationToken cancellationToken = default);
    Task<Result> CreateAsync(TModel model, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(TModel model, CancellationToken cancellationToken = default);
    Task<long> CountAsync(Expression<Func<TModel, bool>>? filter = null, CancellationToken cancellationToken = default);
}

/// <summary>
/// TKey is contravariant because it appears only as an input.
/// </summary>
public interface IGenericStore<in TKey, TModel> : IGenericStore<TModel>
    where TModel : IModel<TKey>
{
    Task<TModel> FindByIdAsync(TKey id, CancellationToken cancellationToken = default);
    Task<Result> DeleteAsync(TKey id, CancellationToken cancellationToken = default);
    Task<Result> UpdateAsync(TModel model, CancellationToken cancellationToken = default);
}
