/*
 * Queries the I/O results of one system within one job in four ways: a full list, a single result
 * by name, a list shaped by a caller's query over the model type, and a count. All four start from
 * the private Query, which turns the job's predictions into their matching systems' I/O results,
 * each paired with the prediction result's TotalSteps. Each method checks cancellation and
 * disposal and rejects a null or empty systemId. The list and lookup methods call
 * Context.VerifyAsync when nothing is found, while the count does not.
 */
using Core.EntityFramework.Stores;
using Extensions;
using JetBrains.Annotations;
using AutoMapper;
using AutoMapper.Extensions.ExpressionMapping;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Predictor.Models.Results;
using Predictor.Stores;
using Predictor.EntityFramework;
using Predictor.EntityFramework.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Predictor.EntityFramework.Stores
{
    public partial class IoResultStore : BaseEntityStore<PredictorContext>, IIoResultStore
    {
        public IoResultStore([NotNull] PredictorContext context, [NotNull] IMapper mapper,
            [NotNull] ILoggerFactory loggerFactory) : base(context, mapper, loggerFactory?.CreateLogger<IoResultStore>()
        )
        {
        }

        public async Task<IList<IoResult>> GetAllForSystemAsync(int jobId, string systemId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            base.ThrowIfDisposed();

            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }
            
            // Each row is converted with ToResult before mapping. An empty set still goes through
            // VerifyAsync and, if that returns, maps to an empty list.
            var io = await Query(jobId, systemId).ToListAsync(cancellationToken);
            
            if (io.Any() == false)
            {
                await Context.VerifyAsync(jobId, systemId);
            }
            
            return Mapper.Map<List<IoResult>>(io.Select(x=>x.ToResult()));
        }

        public async Task<IoResult> FindByNameForSystemAsync(int jobId, string systemId, string ioName,
            CancellationToken cancellationToken =default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            base.ThrowIfDisposed();

            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }
            if (string.IsNullOrEmpty(ioName))
            {
                throw new ArgumentNullException(nameof(ioName));
            }

            // The name filter is part of the database query. Two results with the same name for
            // this job and system make SingleOrDefaultAsync throw. No match leads to VerifyAsync,
            // and a null is then passed to the mapper.
            var io = await Query(jobId, systemId).Where(x=>x.Result.Name == ioName).SingleOrDefaultAsync(cancellationToken);
            
            if (io == null)
            {
                await Context.VerifyAsync(jobId, systemId);
            }

            return Mapper.Map<IoResult>(io?.ToResult());

        }

        public async Task<IList<IoResult>> FindForSystemAsync(int jobId, string systemId, Expression<Func<IQueryable<IoResult>, IQueryable<IoResult>>> query = null, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            base.ThrowIfDisposed();

            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }
            // A missing prediction result or step count gives 0 steps. More than one for the job
            // and system makes SingleOrDefaultAsync throw.
            var totalSteps = await Context.Predictions.Where(x => x.JobId == jobId && x.Result.Systems.Any(s => s.SystemId == systemId))
                .Select(y => y.Result.TotalSteps).SingleOrDefaultAsync(cancellationToken) ?? 0;

            // Projecting to the bare result drops the paired step count, which is why totalSteps
            // is fetched separately and written back onto each result below.
            var results = Query(jobId, systemId).Select(x => x.Result);
            if (query != null)
            {
                // The caller's query is written against model IoResult, and AutoMapper's
                // expression mapping rewrites it for the entity type. Invoking the compiled
                // function only adds its operators onto the IQueryable, so they run when
                // ToListAsync executes rather than over loaded data.
                var entityQuery = Mapper.MapExpression<Expression<Func<IQueryable<Entities.Results.IoResult>, IQueryable<Entities.Results.IoResult>>>>(query);
                results = entityQuery.Compile().Invoke(results);
            }

            var io = await results.ToListAsync(cancellationToken);

            if (io.Any() == false)
            {
                await Context.VerifyAsync(jobId, systemId);
            }

            // The Select is deferred, so totalSteps is assigned to each loaded entity as the
            // mapper enumerates it. For example, a prediction with no step count gives every
            // result TotalSteps 0.
            return Mapper.Map<IList<IoResult>>(io.Select(x =>
            {
                x.TotalSteps = totalSteps;
                return x;
            }));
        }

        public async Task<long> CountForSystemAsync(int jobId, string systemId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            base.ThrowIfDisposed();
            
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }
            // The count runs in the database without loading rows. An unknown job or system gives
            // 0, since no VerifyAsync call is made.
            return await Query(jobId, systemId).CountAsync(cancellationToken);
        }

        /// <summary>
        /// The job's Io results of the system, each with its prediction's step count.
        /// </summary>
        private IQueryable<Entities.Results.StepsTransferResult<Entities.Results.IoResult>> Query(int jobId, string systemId) =>
            Context.Predictions.Where(x => x.JobId == jobId)
                .SelectMany(x => x.Result.Systems.Where(s => s.SystemId == systemId).SelectMany(s => s.IoResults),
                    (x, r) => new Entities.Results.StepsTransferResult<Entities.Results.IoResult> { Result = r, TotalSteps = x.Result.TotalSteps });
    }
}
