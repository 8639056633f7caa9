/*
 * Reads the CPU results recorded for one system within one job and maps them to a single model
 * CpuResult. The private Query goes from the job's predictions, through their result's systems
 * with the given SystemId, to each CPU result, and pairs each one with that prediction result's
 * TotalSteps. GetAllForSystemAsync loads those pairs, converts each with ToResult and hands the
 * whole list to the mapper as one source.
 */
using Core.EntityFramework.Stores;
using Extensions;
using JetBrains.Annotations;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Predictor.Models.Results;
using Predictor.Stores;
using Predictor.EntityFramework;
using Predictor.EntityFramework.Extensions;

using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Predictor.EntityFramework.Stores
{
    public partial class CpuResultStore : BaseEntityStore<PredictorContext>, ICpuResultStore
    {
        public CpuResultStore([NotNull] PredictorContext context, [NotNull] IMapper mapper, [NotNull] ILoggerFactory loggerFactory) : base(context, mapper, loggerFactory?.CreateLogger<CpuResultStore>())
        {
        }

        public async Task<CpuResult> GetAllForSystemAsync(int jobId, string systemId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            base.ThrowIfDisposed();
            var cpu = await Query(jobId, systemId).ToListAsync(cancellationToken);

            // For example, two predictions of the job, each holding system "A" with three CPU
            // results, give six rows. With no rows, VerifyAsync is called for the job and system,
            // and if it returns, the result is null rather than an empty object.
            if (cpu.Any())
            {
                return Mapper.Map<CpuResult>(cpu.Select(x => x.ToResult()).ToList());
            }

            await Context.VerifyAsync(jobId, systemId);
            return null;
        }

        /// <summary>
        /// The job's Cpu results of the system, each with its prediction's step count.
        /// </summary>
        private IQueryable<Entities.Results.StepsTransferResult<Entities.Results.CpuResult>> Query(int jobId, string systemId) =>
            Context.Predictions.Where(x => x.JobId == jobId)
                .SelectMany(x => x.Result.Systems.Where(s => s.SystemId == systemId).SelectMany(s => s.CpuResults),
                    (x, r) => new Entities.Results.StepsTransferResult<Entities.Results.CpuResult> { Result = r, TotalSteps = x.Result.TotalSteps });
    }
}
