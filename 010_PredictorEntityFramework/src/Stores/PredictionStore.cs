/*
 * Stores predictions and their results through an Entity Framework context and uses AutoMapper to
 * convert between stored entities and the Prediction model. Lookups share one set of eager loads
 * (the model, its systems, each system's key and system) before the entity is mapped. Model input
 * text is keyed by system, workload set and interval start and end. UpdateAsync passes a new
 * result to a private routine that takes the result graph apart: it holds back child collections,
 * adds each parent so its key can be read, and bulk inserts the leaf rows after a save has
 * assigned the parent ids. In SaveModelInputAsync, DeleteAsync, UpdateAsync and
 * CreateForPlanAsync, save failures are logged and returned as failed Results instead of thrown.
 */
using AutoMapper;
using AutoMapper.Extensions.ExpressionMapping;
using Core;
using Core.EntityFramework.Stores;
using Core.Exceptions;
using Extensions.EntityFramework;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Predictor.EntityFramework.Entities;
using Predictor.EntityFramework.Entities.Results;
using Predictor.EntityFramework.Entities.Results.Workload;
using Predictor.Extensions;
using Predictor.Models.Plan;
using Predictor.Stores;
using Shared.EntityFramework.Entities;
using Shared.Extensions;
using Shared.Services;
using Shared.Services.Constraints;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Predictor.Models;
using Cpu = Predictor.EntityFramework.Entities.Results.Cpu;
using Io = Predictor.EntityFramework.Entities.Results.Io;
using Workload = Predictor.EntityFramework.Entities.Results.Workload;
using Prediction = Predictor.Models.Prediction;
using PredictionPlan = Predictor.Models.Plan.PredictionPlan;
using PredictionResult = Predictor.EntityFramework.Entities.PredictionResult;

namespace Predictor.EntityFramework.Stores
{
    /// <inheritdoc cref="IPredictionStore" />
    public class PredictionStore : BaseEntityStore<PredictorContext>, IPredictionStore
    {
        /// <summary>
        /// Initialize a new instance of <see cref="T:Predictor.EntityFramework.Stores.PredictionStore" />
        /// </summary>
        /// <param name="context"></param>
        /// <param name="mapper"></param>
        /// <param name="loggerFactory"></param>
        public PredictionStore(
            PredictorContext context,
            IMapper mapper,
            ILoggerFactory loggerFactory) :
            base(context, mapper, loggerFactory?.CreateLogger<PredictionStore>())
        {
        }

        /// <inheritdoc cref="IPredictionStore"/>
        public async Task<Prediction> FindByIdAsync(
            int id,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            // On top of the default includes, this loads each system key's ModelInput so the
            // mapped prediction carries the input text. When no row matches the id, the null
            // entity is passed to the mapper as it is.
            var prediction = await ApplyDefaultIncludes(Context.Predictions)
                .Include(x => x.Model.Systems)
                    .ThenInclude(x => x.Key.ModelInput)
                .FirstOrDefaultAsync(x => x.Id == id, cancellationToken);

            return Mapper.Map<Prediction>(prediction);
        }

        /// <inheritdoc cref="IPredictionStore"/>
        public async Task<string> FindModelInputAsync(
            string systemId,
            string workloadSet,
            IInterval interval,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            #region Argument Checking

            // An empty string is rejected the same way as null, and both raise
            // ArgumentNullException.
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }
            if (string.IsNullOrEmpty(workloadSet))
            {
                throw new ArgumentNullException(nameof(workloadSet));
            }
            if (interval == null)
            {
                throw new ArgumentNullException(nameof(interval));
            }

            #endregion Argument Checking

            // All four key parts must match exactly, so an interval that differs only in its end
            // time finds nothing. The result is null when no key or no input row exists.
            return await Context.SystemModelInputs
                .Where(x => x.Key.SystemId == systemId && x.Key.WorkloadSet == workloadSet && x.Key.StartTime == interval.GetStartTime() && x.Key.EndTime == interval.GetEndTime())
                .Select(x => x.ModelInput)
                .FirstOrDefaultAsync(cancellationToken);
        }

        /// <inheritdoc cref="IPredictionStore"/>
        public async Task<Result> SaveModelInputAsync(
            string modelInput,
            string systemId,
            string workloadSet,
            IInterval interval,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            #region Argument Checking

            if (string.IsNullOrEmpty(modelInput))
            {
                throw new ArgumentNullException(nameof(modelInput));
            }
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }
            if (string.IsNullOrEmpty(workloadSet))
            {
                throw new ArgumentNullException(nameof(workloadSet));
            }
            if (interval == null)
            {
                throw new ArgumentNullException(nameof(interval));
            }

            #endregion Argument Checking

            try
            {
                // The key is loaded with its ModelInput so the code below can choose among three
                // cases: update the input, add an input to an existing key, or create both.
                var key = await Context.Set<PredictionSystemKey>()
                    .Where(x => x.SystemId == systemId && x.WorkloadSet == workloadSet && x.StartTime == interval.GetStartTime() && x.EndTime == interval.GetEndTime())
                    .Include(x => x.ModelInput)
                    .FirstOrDefaultAsync(cancellationToken);

                if (key != null)
                {
                    if (key.ModelInput != null)
                    {
                        // The key came from a tracked query, so changing the text in place is
                        // enough for the save to write it.
                        key.ModelInput.ModelInput = modelInput;
                    }
                    else
                    {
                        // The key exists but has no input, so the new row points at it by KeyId
                        // and no second key is created.
                        await Context.SystemModelInputs.AddAsync(new SystemModelInput
                        {
                            KeyId = key.Id,
                            ModelInput = modelInput,
                        }, cancellationToken);
                    }
                }
                else
                {
                    // A new key needs an existing system. The NotFoundException is thrown inside
                    // the try, so the catch below logs it again and turns it into a failed Result.
                    if (!await Context.Systems.AnyAsync(x => x.Id == systemId, cancellationToken))
                    {
                        Logger.LogError($"System '{systemId}' was not found.");
                        throw new NotFoundException($"System '{systemId}' was not found.");
                    }
                    // The key and the input are added as one graph, so the save inserts the key
                    // and links the input to it.
                    await Context.SystemModelInputs.AddAsync(new SystemModelInput
                    {
                        Key = new PredictionSystemKey
                        {
                            SystemId = systemId,
                            WorkloadSet = workloadSet,
                            StartTime = interval.GetStartTime(),
                            EndTime = interval.GetEndTime()
                        },
                        ModelInput = modelInput
                    }, cancellationToken);
                }

                // The adds and edits above are only queued until this call.
                await AutoSaveChangesAsync(cancellationToken);

                return Result.Success;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Unable to save model input for system '{systemId}', workload set '{workloadSet}' and interval '{interval}'.");
                return Result.Failure(ex);
            }
        }

        /// <inheritdoc cref="IPredictionStore"/>
        public async Task<IList<Prediction>> FindByPlanIdAsync(
            int planId,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            // A plan that has no predictions gives an empty list, not null.
            var predictions = await ApplyDefaultIncludes(Context.Predictions)
                    .Where(x => x.PlanId == planId)
                .ToListAsync(cancellationToken);

            return Mapper.Map<List<Prediction>>(predictions);
        }

        /// <inheritdoc cref="IPredictionStore"/>
        public async Task<PredictionPlan> GetPlanAsync(Prediction model, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            #region Argument Checking

            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            #endregion Argument Checking

            // Plans are joined to predictions on PlanId, and the plan of the prediction with
            // model.Id is selected. Only the Id of the model is used, and the result is null when
            // nothing matches.
            var plan = await Context.Plans.Join(Context.Predictions, r => r.Id, pid => pid.PlanId,
                    (r, pid) => new { r, pid })
                .Where(h => h.pid.Id == model.Id)
                .Select(h => h.r)
                .FirstOrDefaultAsync(cancellationToken);

            return Mapper.Map<PredictionPlan>(plan);
        }

        /// <inheritdoc cref="IPredictionStore"/>
        public async Task<Result> DeleteAsync(
            int id,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            var entity = await Context.Predictions.FirstOrDefaultAsync(x => x.Id == id, cancellationToken);

            if (entity != null)
            {
                // This covers a query that returns an untracked instance, for example under
                // no-tracking query behaviour, so that Remove gets an entity the context tracks.
                if (Context.Entry(entity).State == EntityState.Detached)
                {
                    Context.Predictions.Attach(entity);
                }

                Context.Predictions.Remove(entity);

                try
                {
                    await AutoSaveChangesAsync(cancellationToken);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Unable to delete prediction.");
                    return Result.Failure(ex);
                }

                return Result.Success;
            }

            Logger.LogDebug($"Prediction with id '{id}' not found for deletion.");

            // An unknown id is not an exception. It is logged at debug level and returned as a
            // NotFoundException failure.
            return Result.Failure(new NotFoundException($"Prediction with id '{id}' not found."));
        }

        /// <inheritdoc cref="IPredictionStore"/>
        public async Task<Result> SetJobId(
            int predictionId,
            int jobId,
            CancellationToken cancellationToken = default(CancellationToken)
        )
        {
            // Unlike the other writes, there is no try here, so an exception from the save reaches
            // the caller instead of becoming a failed Result.
            ThrowIfDisposed();
            cancellationToken.ThrowIfCancellationRequested();

            var entity = await Context.Predictions.FirstOrDefaultAsync(x => x.Id.Equals(predictionId), cancellationToken);

            if (entity == null)
            {
                Logger.LogError($"Prediction '{predictionId}' not found.");
                return Result.Failure(new NotFoundException($"Prediction '{predictionId}' not found."));
            }

            entity.JobId = jobId;
            await AutoSaveChangesAsync(cancellationToken);

            return Result.Success;
        }

        /// <inheritdoc cref="IPredictionStore" />
        public virtual async Task<Result> UpdateAsync(Prediction model, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            #region Argument Checking
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            #endregion

            // The current Result is loaded so it can be replaced below.
            var entity = await ApplyDefaultIncludes(Context.Predictions.Include(x => x.Result))
                .FirstOrDefaultAsync(x => x.Id.Equals(model.Id), cancellationToken);

            if (entity != null)
            {
                // The old result is marked for removal only when a new one is supplied. The
                // removal is written by the save inside UpdatePredictionResultAsync.
                if (entity.Result != null && model.Result != null)
                {
                    Context.Remove(entity.Result);
                }

                if (model.Result != null)
                {
                    // On this path only the result is written. The other fields of model are not
                    // mapped onto the entity, and model is not refreshed from it.
                    return await UpdatePredictionResultAsync(Mapper.Map<PredictionResult>(model.Result), entity.Id, cancellationToken);
                }
                // Without a result, the model's values are copied onto the tracked entity and
                // saved.
                Mapper.Map(model, entity);
                try
                {
                    await AutoSaveChangesAsync(cancellationToken);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, $"Unable to update entity.");
                    return Result.Failure(ex);
                }
                // After the save the entity is mapped back, so the caller's instance reflects the
                // stored state.
                Mapper.Map(entity, model);
            }
            else
            {
                // A missing prediction gives a failed Result, not an exception.
                var message = $"Entity with id '{model.Id}' Not Found.";
                Logger.LogError(message);
                return Result.Failure(new NotFoundException(message));
            }

            return Result.Success;
        }

        /// <inheritdoc cref="IPredictionStore" />
        public async Task<Result<Prediction>> CreateForPlanAsync(int planId, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            try
            {
                // The check throws inside the try, so a missing plan also comes back as a logged
                // failure Result.
                if (!await Context.Plans.AnyAsync(x => x.Id == planId, cancellationToken))
                {
                    throw new NotFoundException($"Plan '{planId}' was not found.");
                }

                var entity = new Entities.Prediction
                {
                    PlanId = planId
                };

                await Context.Predictions.AddAsync(entity, cancellationToken);

                await AutoSaveChangesAsync(cancellationToken);

                // Mapping happens after the save so that the returned model has the entity's saved
                // values, including its Id.
                return Result<Prediction>.Success(Mapper.Map<Prediction>(entity));
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Unable to create prediction.");
                return Result<Prediction>.Failure(ex);
            }
        }

        /// <summary>
        /// Writes a full result graph for one prediction in two phases. Entities whose keys are
        /// needed are added to the context and saved, then the leaf rows (IO steps, CPU step
        /// workloads, workload breakdowns and IO breakdown resources) are bulk inserted with the
        /// parent ids that save assigned.
        /// </summary>
        private async Task<Result> UpdatePredictionResultAsync(
            PredictionResult result,
            int predictionId,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                // Change detection and query tracking are turned off for the whole routine. The
                // outer finally turns them back on even when an exception escapes.
                Context.ChangeTracker.AutoDetectChangesEnabled = false;
                Context.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.NoTracking;
                result.PredictionId = predictionId;
                // The prediction's JobId is read here so each resolved system can be linked to
                // that job. It is null when the prediction has no job.
                var jobId = await Context.Predictions.Where(x => x.Id == predictionId).Select(x => x.JobId).FirstOrDefaultAsync(cancellationToken);

                // These maps hold child collections that were taken off their parents, keyed by
                // the parent entity, so they can be inserted once the parent has a real Id.
                Dictionary<IoResult, IList<Io.Step>> steps = new Dictionary<IoResult, IList<Io.Step>>();
                Dictionary<Cpu.Step, IList<Cpu.Workload>> workloads = new Dictionary<Cpu.Step, IList<Cpu.Workload>>();
                Dictionary<Workload.Step, IList<Workload.Breakdown>> breakdowns = new Dictionary<Workload.Step, IList<Workload.Breakdown>>();

                // When there are no systems, only the result row is added.
                if (result.Systems == null)
                {
                    await Context.Set<PredictionResult>().AddAsync(result, cancellationToken);
                }
                else
                {
                    // Systems are taken off before AddAsync so that adding the result does not
                    // also add the whole graph. Each level is added separately below.
                    var resultSystems = result.Systems;
                    result.Systems = null;
                    await Context.Set<PredictionResult>().AddAsync(result, cancellationToken);
                    // Systems with no SystemId are matched by NormalizedName, using one query for
                    // all of them. The query is skipped when every system already has an id.
                    var lookupSystems = resultSystems.Where(x => x.SystemId == null).Select(x => x.System.NormalizedName).ToList();
                    var actualSystems = lookupSystems.Any()
                        ? await Context.Systems.AsNoTracking().Where(x => lookupSystems.Contains(x.NormalizedName)).ToListAsync(cancellationToken)
                        : new List<Shared.EntityFramework.Entities.System>();

                    List<Workload.Step> allWorkloadSteps = new List<Workload.Step>();
                    List<Cpu.Step> allCpuSteps = new List<Cpu.Step>();
                    List<Workload.Advice> allAdvice = new List<Workload.Advice>();
                    foreach (var system in resultSystems)
                    {
                        // The system's foreign key is set from the key value the context holds for
                        // the result that was just added.
                        system.PredictionResultId = Context.Entry(result).Property(p => p.Id).CurrentValue;

                        if (system.SystemId == null)
                        {
                            // When a match is found, its id is used and the navigation is cleared
                            // so the existing system is not inserted again. With no match, the
                            // navigation stays and the system is added along with the
                            // SystemResult.
                            var actualSystem = actualSystems.FirstOrDefault(x => x.NormalizedName == system.System.NormalizedName);
                            if (actualSystem != null)
                            {
                                system.SystemId = actualSystem.Id;
                                system.System = null;
                            }
                        }
                        else
                        {
                            // With an id already set, only the foreign key is kept.
                            system.System = null;
                        }

                        // SystemStore reads the systems of a job through these rows.
                        if (jobId != null && system.SystemId != null)
                        {
                            // One JobSystemData row is added for each system result that has a
                            // resolved SystemId, but only when the prediction has a job.
                            await Context.JobSystemDatas.AddAsync(new Shared.EntityFramework.Entities.JobSystemData { JobId = jobId.Value, SystemId = system.SystemId }, cancellationToken);
                        }

                        // Child collections are taken off before the add for the same reason as
                        // the systems: so the add does not pull in the whole subtree.
                        var systemWorkloads = system.WorkloadResults;
                        system.WorkloadResults = null;
                        var systemCpu = system.CpuResults;
                        system.CpuResults = null;
                        var systemIo = system.IoResults;
                        system.IoResults = null;

                        await Context.Set<SystemResult>().AddAsync(system, cancellationToken);

                        var systemId = Context.Entry(system).Property(p => p.Id).CurrentValue;
                        foreach (var workload in systemWorkloads)
                        {
                            workload.SystemResultId = systemId;

                            var workloadSteps = workload.Steps;
                            workload.Steps = null;
                            var workloadAdvice = workload.Advice;
                            workload.Advice = null;

                            await Context.Set<WorkloadResult>().AddAsync(workload, cancellationToken);
                            var workloadId = Context.Entry(workload).Property(p => p.Id).CurrentValue;

                            // Advice is collected and added in one range after the loop.
                            if (workloadAdvice != null)
                            {
                                workloadAdvice.ResultId = workloadId;
                                allAdvice.Add(workloadAdvice);
                            }

                            foreach (var s in workloadSteps)
                            {
                                s.WorkloadResultId = workloadId;

                                // Breakdowns are held per step because their WorkloadStepId can
                                // only be set after the step is saved. The step itself is added in
                                // a range later.
                                var workloadBreakdown = s.Breakdowns;
                                s.Breakdowns = null;
                                allWorkloadSteps.Add(s);

                                if (workloadBreakdown != null)
                                {
                                    breakdowns[s] = workloadBreakdown.ToList();
                                }
                            }
                        }
                        foreach (var cpu in systemCpu)
                        {
                            cpu.SystemResultId = systemId;

                            var cpuSteps = cpu.Steps;
                            cpu.Steps = null;

                            await Context.Set<CpuResult>().AddAsync(cpu, cancellationToken);

                            foreach (var sr in cpuSteps)
                            {
                                // Each CPU step takes the key of its parent CPU result. Its
                                // workloads are held back for the bulk insert keyed by the step.
                                sr.CpuResultId = Context.Entry(cpu).Property(p => p.Id).CurrentValue;

                                var workload = sr.Workloads;
                                sr.Workloads = null;
                                allCpuSteps.Add(sr);

                                if (workload != null)
                                {
                                    workloads[sr] = workload.ToList();
                                }
                            }
                        }

                        // Each IO result gets the system's key in the key selector and gives up
                        // its steps in the value selector. The new pairs are merged with those
                        // from earlier systems, and GroupBy joins the step lists of keys that
                        // compare equal.
                        steps = steps.Concat(systemIo.ToDictionary(x =>
                        {
                            x.SystemResultId = systemId;
                            return x;
                        }, x =>
                        {
                            var ioSteps = x.Steps;
                            x.Steps = null;
                            return ioSteps;
                        }))
                            .GroupBy(x => x.Key)
                            .ToDictionary(x => x.Key, x => (IList<Io.Step>)x.SelectMany(y => y.Value).ToList());
                    }

                    // The collected steps, IO results and advice are added in ranges once every
                    // system has been walked.
                    await Context.Set<Cpu.Step>().AddRangeAsync(allCpuSteps, cancellationToken);
                    await Context.Set<Workload.Step>().AddRangeAsync(allWorkloadSteps, cancellationToken);
                    await Context.Set<IoResult>().AddRangeAsync(steps.Keys, cancellationToken);
                    await Context.Set<Workload.Advice>().AddRangeAsync(allAdvice, cancellationToken);
                }

                try
                {
                    // This save writes all added rows and assigns the Ids that the bulk inserts
                    // below read from the parent entities.
                    await AutoSaveChangesAsync(cancellationToken);
                    try
                    {
                        // For providers other than the in-memory one, the connection is opened
                        // before the bulk inserts and closed in the finally below.
                        if (!Context.Database.IsInMemory())
                        {
                            await Context.Database.GetDbConnection().OpenAsync(cancellationToken);
                        }

                        // Each IO step takes the Id of its IoResult, which is now set by the save
                        // above.
                        await Context.BulkInsertAsync(steps?.SelectMany(x => x.Value.Select(s =>
                        {
                            s.IoResultId = x.Key.Id;
                            return s;
                        })), cancellationToken);
                        // CPU step workloads and workload breakdowns are linked the same way,
                        // through the step saved above.
                        await Context.BulkInsertAsync(workloads.SelectMany(x => x.Value.Select(s =>
                        {
                            s.StepId = x.Key.Id;
                            return s;
                        })), cancellationToken);
                        await Context.BulkInsertAsync(breakdowns.SelectMany(x => x.Value.Select(s =>
                        {
                            s.WorkloadStepId = x.Key.Id;
                            return s;
                        })), cancellationToken);

                        // Resources of IO breakdowns take the breakdown's type as an int and its
                        // WorkloadStepId, which was set in the previous insert. Breakdowns with no
                        // resources are skipped.
                        await Context.BulkInsertAsync(breakdowns
                            .SelectMany(x => x.Value)
                            .OfType<IoBreakdown>()
                            .Where(x => x.Resources != null)
                            .SelectMany(x => x.Resources
                                .Select(r =>
                                {
                                    r.IoBreakdownType = (int)x.Type;
                                    r.IoBreakdownId = x.WorkloadStepId;
                                    return r;
                                })), cancellationToken);

                        // A final save writes any changes still pending after the bulk inserts.
                        await Context.SaveChangesAsync(cancellationToken);
                    }
                    finally
                    {
                        if (!Context.Database.IsInMemory())
                        {
                            await Context.Database.GetDbConnection().CloseAsync();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Unable to update prediction results.");
                    return Result.Failure(ex);
                }
            }
            finally
            {
                // The settings go back to TrackAll and true, not to the values they had before
                // this call.
                Context.ChangeTracker.QueryTrackingBehavior = QueryTrackingBehavior.TrackAll;
                Context.ChangeTracker.AutoDetectChangesEnabled = true;
            }

            return Result.Success;
        }

        /// <summary>
        /// Applies the default navigation includes to a prediction query.
        /// </summary>
        protected virtual IQueryable<Entities.Prediction> ApplyDefaultIncludes(IQueryable<Entities.Prediction> query)
        {
            // Loads the model, its systems, each system's key and that key's system in one query,
            // so the mapped prediction has these navigations filled in.
            return query.Include(x => x.Model)
                .ThenInclude(m => m.Systems)
                .ThenInclude(s => s.Key)
                .ThenInclude(k => k.System);
        }

        /// <inheritdoc cref="IPredictionStore.FindByJobIdAsync"/>
        public async Task<Prediction> FindByJobIdAsync(
            int jobId,
            CancellationToken cancellationToken = default(CancellationToken)
        )
        {
            cancellationToken.ThrowIfCancellationRequested();
            ThrowIfDisposed();

            // The first prediction whose JobId equals jobId is returned, or null mapped as it is
            // when none matches.
            var prediction = await ApplyDefaultIncludes(Context.Predictions)
                .FirstOrDefaultAsync(x => x.JobId.Equals(jobId), cancellationToken);

            return Mapper.Map<Prediction>(prediction);
        }

    }
}
