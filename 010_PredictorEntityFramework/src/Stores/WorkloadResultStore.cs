/*
 * Reads workload prediction results for one system of a job and maps them to model types. Every
 * query starts at the job's predictions and narrows by system id, then by workload name, step
 * number and breakdown type as needed. When a query comes back empty, the Verify helpers check
 * each level in turn and throw NotFoundException naming the missing one. Resource queries can be
 * paged or filtered by a caller-supplied expression written against the model type and translated
 * to the entity type.
 */
using AutoMapper;
using Core.EntityFramework.Stores;
using Core.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Predictor.EntityFramework.Entities.Results;
using Predictor.EntityFramework.Entities.Results.Workload;
using Predictor.EntityFramework.Extensions;
using Predictor.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Predictor.EntityFramework.Stores
{
    public partial class WorkloadResultStore : BaseEntityStore<PredictorContext>, IWorkloadResultStore
    {
        public WorkloadResultStore(PredictorContext context, IMapper mapper, ILoggerFactory loggerFactory) : base(context, mapper, loggerFactory?.CreateLogger<WorkloadResultStore>())
        { }

        /// <summary>
        /// Returns the first workload with this name on the system. If none is found, Verify throws
        /// for a missing workload after the job and system check, and if it does not throw, the
        /// method maps a null result.
        /// </summary>
        public async Task<Models.Results.WorkloadResult> FindByNameForSystemAsync(int jobId, string systemId, string workloadName,
            CancellationToken cancellationToken = default)
        {
            // Each match is wrapped in StepsTransferResult inside the query and unwrapped by
            // ToResult after loading.
            var combined = await Context.Predictions.Where(x => x.JobId == jobId)
                .SelectMany(x => x.Result.Systems.Where(s => s.SystemId == systemId))
                .SelectMany(w => w.WorkloadResults.Where(x => x.Name == workloadName))
                .Select(x => new StepsTransferResult<WorkloadResult>(x))
                .FirstOrDefaultAsync(cancellationToken);

            if (combined == null)
                await Verify(jobId, systemId, workloadName);

            return Mapper.Map<Models.Results.WorkloadResult>(combined?.ToResult());
        }

        /// <summary>
        /// Returns every workload of the system. An empty list is checked only at job and system
        /// level, never for individual workloads.
        /// </summary>
        public async Task<IList<Models.Results.WorkloadResult>> GetAllForSystemAsync(int jobId, string systemId, CancellationToken cancellationToken = default)
        {
            var summaries = await Context.Predictions.Where(x => x.JobId == jobId)
                .SelectMany(x => x.Result.Systems.Where(s => s.SystemId == systemId))
                .SelectMany(w => w.WorkloadResults)
                .Select(x => new StepsTransferResult<WorkloadResult>(x))
                .ToListAsync(cancellationToken);

            if (!summaries.Any())
                await Context.VerifyAsync(jobId, systemId);

            return Mapper.Map<IList<Models.Results.WorkloadResult>>(summaries.Select(x => x.ToResult()).ToList());
        }

        /// <summary>
        /// Same as GetAllForSystemAsync except that each result is wrapped with Steps.None before
        /// ToResult, so the two methods differ only in what that wrapper carries across.
        /// </summary>
        public async Task<IList<Models.Results.WorkloadResult>> GetAllRiskForSystemAsync(int jobId, string systemId, CancellationToken cancellationToken = default)
        {
            var summaries = await Context.Predictions.Where(x => x.JobId == jobId)
                .SelectMany(x => x.Result.Systems.Where(s => s.SystemId == systemId))
                .SelectMany(w => w.WorkloadResults)
                .Select(x => new StepsTransferResult<WorkloadResult>(x, Steps.None))
                .ToListAsync(cancellationToken);

            if (!summaries.Any())
                await Context.VerifyAsync(jobId, systemId);

            return Mapper.Map<IList<Models.Results.WorkloadResult>>(summaries.Select(x => x.ToResult()).ToList());
        }

        /// <summary>
        /// Collects the I/O breakdowns of one step, and OfType filters the mixed Breakdowns
        /// collection so CPU breakdowns never appear. An empty list leads to the step-level Verify,
        /// which throws when the workload or the step is missing, after the job and system check.
        /// </summary>
        public async Task<IList<Models.Results.Workload.IoBreakdown>> GetAllIoBreakdownsForStepAsync(int jobId, string systemId, string workloadName, int stepNumber, CancellationToken cancellationToken = default)
        {
            var summaries = await Context.Predictions.Where(x => x.JobId == jobId)
                .SelectMany(x => x.Result.Systems.Where(s => s.SystemId == systemId))
                .SelectMany(w => w.WorkloadResults).Where(x => x.Name == workloadName)
                .SelectMany(x => x.Steps.Where(s => s.StepNumber == stepNumber))
                .SelectMany(x => x.Breakdowns.OfType<IoBreakdown>())
                .ToListAsync(cancellationToken);

            if (!summaries.Any())
                await Verify(jobId, systemId, workloadName, stepNumber);

            return Mapper.Map<IList<Models.Results.Workload.IoBreakdown>>(summaries);
        }

        /// <summary>
        /// Mirrors the I/O version for CpuBreakdown. A step that holds only I/O breakdowns passes
        /// the workload and step checks and gives an empty list.
        /// </summary>
        public async Task<IList<Models.Results.Workload.CpuBreakdown>> GetAllCpuBreakdownsForStepAsync(int jobId, string systemId, string workloadName, int stepNumber, CancellationToken cancellationToken = default)
        {
            var summaries = await Context.Predictions.Where(x => x.JobId == jobId)
                .SelectMany(x => x.Result.Systems.Where(s => s.SystemId == systemId))
                .SelectMany(w => w.WorkloadResults).Where(x => x.Name == workloadName)
                .SelectMany(x => x.Steps.Where(s => s.StepNumber == stepNumber))
                .SelectMany(x => x.Breakdowns.OfType<CpuBreakdown>())
                .ToListAsync(cancellationToken);

            if (!summaries.Any())
                await Verify(jobId, systemId, workloadName, stepNumber);

            return Mapper.Map<IList<Models.Results.Workload.CpuBreakdown>>(summaries);
        }

        /// <summary>
        /// Counts the step's resources in the database without loading them. Cancellation and
        /// disposal are checked before the arguments, and an empty string is rejected the same way
        /// as null. A count of zero is returned as is, with no Verify call, so a missing step also
        /// gives 0.
        /// </summary>
        public async Task<long> ResourcesCountForStepAsync(int jobId, string systemId, string workloadName, int stepNumber, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            ThrowIfDisposed();

            if (string.IsNullOrEmpty(systemId))
                throw new ArgumentNullException(nameof(systemId));

            if (string.IsNullOrEmpty(workloadName))
                throw new ArgumentNullException(nameof(workloadName));

            return await ResourceQuery(jobId, systemId, workloadName, stepNumber).CountAsync(cancellationToken);
        }

        /// <summary>
        /// Loads the step's resources, optionally reshaped by query, after the same guards that
        /// ResourcesCountForStepAsync runs.
        /// </summary>
        public async Task<IList<Models.Results.Workload.Resource>> FindResourcesForStepAsync(int jobId, string systemId, string workloadName, int stepNumber,
            Expression<Func<IQueryable<Models.Results.Workload.Resource>, IQueryable<Models.Results.Workload.Resource>>>
                query = null, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            ThrowIfDisposed();

            if (string.IsNullOrEmpty(systemId))
                throw new ArgumentNullException(nameof(systemId));

            if (string.IsNullOrEmpty(workloadName))
                throw new ArgumentNullException(nameof(workloadName));

            IQueryable<Entities.Results.Workload.Resource> paged = ResourceQuery(jobId, systemId, workloadName, stepNumber);
            // AutoMapper maps the model-level expression to its entity equivalent, which is then
            // compiled and applied to the IQueryable, so operators such as Skip and Take still run
            // in the database. For q => q.Skip(20).Take(10), only resources 21 to 30 are fetched.
            // A null query loads all of them.
            List<Entities.Results.Workload.Resource> result =
                await (query != null ? Mapper.Map<Expression<Func<IQueryable<Entities.Results.Workload.Resource>, IQueryable<Entities.Results.Workload.Resource>>>>(query).Compile()(paged) : paged).ToListAsync(cancellationToken);

            // An empty page past the last resource also reaches Verify. Its workload and step
            // checks pass when the step exists, so the caller gets an empty list.
            if (!result.Any())
                await Verify(jobId, systemId, workloadName, stepNumber);

            return Mapper.Map<IList<Models.Results.Workload.Resource>>(result);
        }

        /// <summary>
        /// The resources of a step's I/O breakdowns.
        /// </summary>
        private IQueryable<Entities.Results.Workload.Resource> ResourceQuery(int jobId, string systemId, string workloadName, int stepNumber) =>
            Context.Predictions.Where(x => x.JobId == jobId)
                .SelectMany(x => x.Result.Systems.Where(s => s.SystemId == systemId))
                .SelectMany(w => w.WorkloadResults).Where(x => x.Name == workloadName)
                .SelectMany(x => x.Steps.Where(s => s.StepNumber == stepNumber))
                .SelectMany(x => x.Breakdowns.OfType<IoBreakdown>())
                .SelectMany(x => x.Resources);

        /// <summary>
        /// Runs the job and system check first, then throws when no matching system has the
        /// workload. AllAsync is true on an empty sequence, so if no system matched at all and
        /// VerifyAsync returned, this throws too.
        /// </summary>
        protected async Task Verify(int jobId, string systemId, string workloadName)
        {
            await Context.VerifyAsync(jobId, systemId);

            if (await Context.Predictions.Where(x => x.JobId == jobId)
                    .SelectMany(x => x.Result.Systems.Where(s => s.SystemId == systemId))
                    .AllAsync(x => x.WorkloadResults.All(w => w.Name != workloadName)))
                throw new NotFoundException($"Workload '{workloadName}' for system '{systemId}' and job '{jobId}' was not found.");
        }

        /// <summary>
        /// Reuses the workload check, so a missing workload is reported ahead of a missing step. It
        /// then throws when none of the matching workloads has the step number.
        /// </summary>
        protected async Task Verify(int jobId, string systemId, string workloadName, int stepNumber)
        {
            await Verify(jobId, systemId, workloadName);

            if (await Context.Predictions.Where(x => x.JobId == jobId)
                    .SelectMany(x => x.Result.Systems.Where(s => s.SystemId == systemId))
                    .SelectMany(s => s.WorkloadResults)
                    .Where(w => w.Name == workloadName)
                    .AllAsync(x => x.Steps.All(s => s.StepNumber != stepNumber)))
                throw new NotFoundException($"Step '{stepNumber}' for workload '{workloadName}', system '{systemId}', and job '{jobId}' was not found.");
        }
    }
}
