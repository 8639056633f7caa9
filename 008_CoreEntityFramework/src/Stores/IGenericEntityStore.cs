/*
 * Extends the generic store with queries that take an optional expression shaping an IQueryable of
 * models, plus include expressions, in forms with and without a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Core.Stores;

namespace Core.EntityFramework.Stores
{
    public interface IGenericEntityStore<TModel> : IGenericStore<TModel>
    {
        Task<IList<TModel>> FindAsync(Expression<Func<IQueryable<TModel>, IQueryable<TModel>>> query = null,
            params Expression<Func<TModel, object>>[] includes);

        Task<IList<TModel>> FindAsync(CancellationToken cancellationToken,
            Expression<Func<IQueryable<TModel>, IQueryable<TModel>>> query = null,
            params Expression<Func<TModel, object>>[] includes);
    }
}
