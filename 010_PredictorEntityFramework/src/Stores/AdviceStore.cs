/*
 * Loads the system results that belong to one job and maps them to model SystemResult objects.
 * Each result comes with its workload results, each workload's steps and its advice with disks,
 * and the system itself. The job is reached through two joins: system result to prediction result
 * by PredictionResultId, then prediction result to the prediction whose JobId matches.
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

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Predictor.EntityFramework.Extensions;

namespace Predictor.EntityFramework.Stores
{
    public class AdviceStore : BaseEntityStore<PredictorContext>, IAdviceStore
    {
        public AdviceStore([NotNull] PredictorContext context, [NotNull] IMapper mapper, [NotNull] ILoggerFactory loggerFactory) : base(context, mapper, loggerFactory?.CreateLogger<AdviceStore>())
        {
        }

        public async Task<IList<SystemResult>> FindByJobIdAsync(int jobId,
            CancellationToken cancellationToken =default)
        {
            ThrowIfDisposed();
            cancellationToken.ThrowIfCancellationRequested();

            // The last join projects back to the system result alone, which lets the Include
            // chains apply to it. WorkloadResults is included twice because each ThenInclude path
            // starts from its own Include.
            var systemResults = await Context.Set<Entities.Results.SystemResult>()
                .Join(Context.Set<Entities.PredictionResult>(), sr => sr.PredictionResultId, pr => pr.Id,
                    (sr, pr) => new
                    {
                        sr,
                        pr
                    })
                .Join(Context.Predictions.Where(x => x.JobId != null && x.JobId == jobId), h => h.pr.PredictionId, p => p.Id, (h, p) => h.sr)
                .Include(x => x.WorkloadResults)
                .ThenInclude(x => x.Steps)
                .Include(x => x.WorkloadResults)
                .ThenInclude(x => x.Advice)
                .ThenInclude(x => x.Disks)
                .Include(x => x.System)
                .ToListAsync(cancellationToken);

            // Only an empty list leads to Context.VerifyAsync for the job. If that call returns,
            // the empty list is mapped and returned as usual.
            if (systemResults.Any() == false)
            {
                await Context.VerifyAsync(jobId);
            }

            return Mapper.Map<List<SystemResult>>(systemResults);
        }
    }
}
