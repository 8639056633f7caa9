/*
 * Declares a generic asynchronous store for hardware definition models with long ids. It supports
 * plain CRUD, query-expression search, counts, replacement of a whole list, and lookup from a
 * discovered value plus a platform. Separate members delete or count user-defined entries. Every
 * member takes an optional cancellation token.
 */
using Core.Models;
using Core.Stores;
using Predictor.Models.Hardware;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Predictor.Stores.Hardware
{
    /// <summary>
    /// TModel must be a class implementing IModel&lt;long&gt;. TModelDiscovered is contravariant,
    /// marked in, so it may appear only as an input, as in FindByDiscoveredTypeAsync.
    /// </summary>
    public interface IDefinitionStore<TModel, in TModelDiscovered> : IBaseStore
        where TModel : class, IModel<long>
    {
        Task<IList<TModel>> GetAllAsync(CancellationToken cancellationToken = default(CancellationToken));
        Task<TModel> FindByIdAsync(long id, CancellationToken cancellationToken = default(CancellationToken));
        Task<Core.Result> UpdateAsync(TModel model, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// The query is an expression tree mapping an IQueryable to an IQueryable, so it can
        /// compose filters, ordering or paging. It defaults to null.
        /// </summary>
        Task<IList<TModel>> FindAsync(Expression<Func<IQueryable<TModel>, IQueryable<TModel>>> query = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// User-defined deletion comes as two overloads, one by id and one by model instance.
        /// </summary>
        Task<Core.Result> DeleteUserDefinedAsync(long id, CancellationToken cancellationToken = default(CancellationToken));
        Task<Core.Result> DeleteUserDefinedAsync(TModel model, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Both count members take an optional predicate expression. One is limited by name to
        /// user-defined entries.
        /// </summary>
        Task<long> CountUserDefinedAsync(Expression<Func<TModel, bool>> filter = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<long> CountAsync(Expression<Func<TModel, bool>> filter = null, CancellationToken cancellationToken = default(CancellationToken));
        Task<Core.Result> CreateAsync(TModel model, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// This takes a whole list of models in a single call, not one model.
        /// </summary>
        Task<Core.Result> ReplaceAsync(IList<TModel> models, CancellationToken cancellationToken = default);
        Task<TModel> FindByDiscoveredTypeAsync(TModelDiscovered discovered, PlatformType platform, CancellationToken cancellationToken = default);
    }
}
