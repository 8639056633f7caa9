/*
 * Runs prediction solves and serves their results. SolveAsync creates a prediction record for a
 * plan and enqueues a background solve job. It links the job id to that record and then removes
 * the plan's earlier predictions and their jobs. ConstructModelAsync loads the plan behind a
 * prediction and fills the prediction's Model through the solve model service. Most other methods
 * check their string arguments and then pass the call to one of several result stores, keyed by
 * job id and system id; the paged variants wrap those lookups in PagedList.CreateAsync.
 * GetModelInputAsync returns model input JSON, either stored or fetched from the analytic service,
 * with system and virtual machine ids added, and saves it per workload set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Core;
using Core.Exceptions;
using Core.Extensions;
using Core.Filtering;
using Core.Paging;
using Core.Sorting;
using Hangfire.Monitoring.Api.Services;
using Microsoft.Extensions.Logging;
using Predictor.Jobs;
using Predictor.Models;
using Predictor.Models.Plan;
using Predictor.Models.Results;
using Predictor.Models.Results.Workload;
using Predictor.Models.Validation;
using Predictor.Services.Constraints;
using Predictor.Stores;
using Shared.Extensions;
using Shared.Models;
using Shared.Services.Constraints;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SystemTask = System.Threading.Tasks.Task;

namespace Predictor.Services
{
    /// <summary>
    /// Implementation of <see cref="IPredictionService"/>.
    /// </summary>
    public class PredictionService : IPredictionService
    {
        /// <summary>
        /// Stores for prediction records and for each kind of solve result; like every dependency
        /// here, each is required and is set once in the constructor.
        /// </summary>
        private readonly IPredictionStore _store;
        private readonly IPredictionResultStore _resultStore;
        private readonly IWorkloadResultStore _workloadResultStore;
        private readonly ICpuResultStore _cpuResultStore;
        private readonly IIoResultStore _ioResultStore;
        private readonly IAdviceStore _adviceStore;
        private readonly ISystemService _systemService;
        private readonly IJobService _jobService;
        private readonly IPagingValidator _pagingValidator;
        private readonly IAnalyticService _analyticService;
        /// <summary>
        /// Adjusts an interval before it is sent to the analytic service in GetModelInputAsync.
        /// </summary>
        private readonly IAdjustIntervalService _intervalService;
        private readonly ISolveModelService _solveModelService;
        private readonly ILogger<PredictionService> _logger;

        /// <summary>
        /// Creates a new instance of <see cref="PredictionService"/>.
        /// </summary>
        /// <param name="store">The <see cref="IPredictionStore"/>.</param>
        /// <param name="predictionResultStore">The <see cref="IPredictionResultStore"/>.</param>
        /// <param name="workloadResultStore">The <see cref="IWorkloadResultStore"/>.</param>
        /// <param name="cpuResultStore">The <see cref="ICpuResultStore"/>.</param>
        /// <param name="ioResultStore">The <see cref="IIoResultStore"/>.</param>
        /// <param name="adviceStore">The <see cref="IAdviceStore"/>.</param>
        /// <param name="systemService">The <see cref="ISystemService"/>.</param>
        /// <param name="jobService">The <see cref="IJobService"/>.</param>
        /// <param name="pagingValidator">The <see cref="IPagingValidator"/>.</param>
        /// <param name="analyticService">The <see cref="IAnalyticService"/>.</param>
        /// <param name="intervalService">The <see cref="IAdjustIntervalService"/>.</param>
        /// <param name="solveModelService">The <see cref="ISolveModelService" />.</param>
        /// <param name="loggerFactory">The <see cref="ILoggerFactory"/>.</param>
        public PredictionService(
            IPredictionStore store,
            IPredictionResultStore predictionResultStore,
            IWorkloadResultStore workloadResultStore,
            ICpuResultStore cpuResultStore,
            IIoResultStore ioResultStore,
            IAdviceStore adviceStore,
            ISystemService systemService,
            IJobService jobService,
            IPagingValidator pagingValidator,
            IAnalyticService analyticService,
            IAdjustIntervalService intervalService,
            ISolveModelService solveModelService,
            ILoggerFactory loggerFactory)
        {
            // Every dependency is checked here, so a missing one fails when the service is built
            // rather than on first use.
            _store = store ?? throw new ArgumentNullException(nameof(store));
            _resultStore = predictionResultStore ?? throw new ArgumentNullException(nameof(predictionResultStore));
            _workloadResultStore = workloadResultStore ?? throw new ArgumentNullException(nameof(workloadResultStore));
            _cpuResultStore = cpuResultStore ?? throw new ArgumentNullException(nameof(cpuResultStore));
            _ioResultStore = ioResultStore ?? throw new ArgumentNullException(nameof(ioResultStore));
            _adviceStore = adviceStore ?? throw new ArgumentNullException(nameof(adviceStore));
            _systemService = systemService ?? throw new ArgumentNullException(nameof(systemService));
            _jobService = jobService ?? throw new ArgumentNullException(nameof(jobService));
            _pagingValidator = pagingValidator ?? throw new ArgumentNullException(nameof(pagingValidator));
            _analyticService = analyticService ?? throw new ArgumentNullException(nameof(analyticService));
            _intervalService = intervalService ?? throw new ArgumentNullException(nameof(intervalService));
            _solveModelService = solveModelService ?? throw new ArgumentNullException(nameof(solveModelService));
            // A null factory makes the null-conditional call yield null, which the coalescing
            // operator turns into an ArgumentNullException.
            _logger = loggerFactory?.CreateLogger<PredictionService>() ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <inheritdoc/>
        public async Task<Result<int>> SolveAsync(PredictionPlan plan, LogLevel? logLevel = null)
        {
            if (plan == null) { throw new ArgumentNullException(nameof(plan)); }
            // Earlier predictions for the plan are read before the new one is created, so the
            // cleanup loop below works from that earlier list and does not include the record
            // created next.
            var previousResults = await _store.FindByPlanIdAsync(plan.Id).ConfigureAwait(false);

            var createResult = await _store.CreateForPlanAsync(plan.Id).ConfigureAwait(false);
            if (!createResult.Succeeded)
            {
                // Creation failed, so no job has been enqueued yet and nothing needs undoing; the
                // store's errors are passed back unchanged.
                _logger.LogError("Error creating the prediction model.", createResult.Errors);
                return Result<int>.Failure(createResult.Errors.ToArray());
            }

            // The job receives only the new prediction id, the requested log level and null for
            // its third argument; the returned job id is what the caller gets on success.
            var jobId = await _jobService
                .EnqueueAsync<SolvePredictionModelJob>(job => job.ExecuteAsync(createResult.Value.Id, logLevel, null))
                .ConfigureAwait(false);
            // Linking the job to the record is what lets GetByJobIdAsync and the result lookups
            // find this prediction by job id.
            var jobResult = await _store.SetJobId(createResult.Value.Id, jobId).ConfigureAwait(false);
            if (!jobResult.Succeeded)
            {
                _logger.LogError($"Job '{jobId}' enqueued but unable to update prediction.  Job will be deleted.", jobResult.Errors);
                // The job was queued but could not be linked, so it is deleted and the method
                // returns failure; the previous predictions are left untouched.
                await _jobService.DeleteAsync(jobId).ConfigureAwait(false);
                return Result<int>.Failure(jobResult.Errors.ToArray());
            }

            // Old predictions are removed only after the new job is queued and linked, so any
            // earlier failure leaves the previous results in place.
            foreach (var result in previousResults)
            {
                if (result.JobId != null)
                {
                    // JobId is nullable; the old record's job is deleted before the record itself.
                    await _jobService.DeleteAsync((int)result.JobId).ConfigureAwait(false);
                }

                var deleteResult = await _store.DeleteAsync(result.Id).ConfigureAwait(false);
                if (!deleteResult.Succeeded)
                {
                    // A failed delete is logged and the loop moves on; the method still reports
                    // success with the new job id.
                    _logger.LogError($"Unable to delete result '{result.Id}' for plan '{plan.Id}'.", deleteResult.Exception());
                }
            }

            return Result<int>.Success(jobId);
        }

        /// <inheritdoc />
        public async Task<Result> ConstructModelAsync(Prediction prediction)
        {
            // This check is outside the try block, so a null prediction throws instead of being
            // returned as a failed Result.
            if (prediction == null)
            {
                throw new ArgumentNullException(nameof(prediction));
            }

            // Any exception inside the try, including the NotFoundException for a missing plan, is
            // returned as a failed Result rather than thrown to the caller.
            try
            {
                var plan = await _store.GetPlanAsync(prediction).ConfigureAwait(false);
                if (plan == null)
                {
                    _logger.LogDebug($"Failed to load plan for prediction '{prediction.Id}'.");
                    throw new NotFoundException($"Plan for prediction '{prediction.Id}' was not found.");
                }

                // results is the same object as prediction, so Model is set on the caller's
                // instance; nothing is saved here, and UpdateAsync is the method in this class
                // that writes a prediction back to the store.
                var results = prediction;

                // The model is built with ValidationType.Solve, the same validation mode the name
                // of the enqueued solve job points to.
                results.Model = await _solveModelService.BuildModelAsync(plan, ValidationType.Solve).ConfigureAwait(false);

                return Result.Success;
            }
            catch (Exception ex)
            {
                return Result.Failure(ex);
            }
        }

        /// <inheritdoc/>
        public Task<PredictionResult> GetResultForJobAsync(int jobId) => _resultStore.FindByJobIdAsync(jobId);

        /// <inheritdoc />
        public Task<Prediction> GetByJobIdAsync(int jobId) => _store.FindByJobIdAsync(jobId);

        /// <inheritdoc />
        public Task<Prediction> FindByIdAsync(int id) => _store.FindByIdAsync(id);

        /// <inheritdoc />
        public Task<Result> UpdateAsync(Prediction prediction)
        {
            if (prediction == null)
            {
                throw new ArgumentNullException(nameof(prediction));
            }

            return _store.UpdateAsync(prediction);
        }

        /// <inheritdoc />
        public Task<IList<WorkloadResult>> GetAllWorkloadsAsync(int jobId, string systemId)
        {
            // An empty string counts as missing too and raises ArgumentNullException; the other
            // system id and name checks below follow the same rule.
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            return _workloadResultStore.GetAllForSystemAsync(jobId, systemId);
        }

        /// <inheritdoc/>
        public Task<IList<WorkloadResult>> GetRiskForAllWorkloadsAsync(int jobId, string systemId)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            return _workloadResultStore.GetAllRiskForSystemAsync(jobId, systemId);
        }

        /// <inheritdoc />
        public Task<WorkloadResult> FindWorkloadAsync(int jobId, string systemId, string workloadName)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (string.IsNullOrEmpty(workloadName))
            {
                throw new ArgumentNullException(nameof(workloadName));
            }

            return _workloadResultStore.FindByNameForSystemAsync(jobId, systemId, workloadName);
        }

        /// <inheritdoc />
        public async Task<IList<Step>> FindWorkloadStepsAsync(int jobId, string systemId, string workloadName)
        {
            // Argument checks happen inside FindWorkloadAsync; a workload the store does not
            // return becomes a NotFoundException here.
            var workload = await FindWorkloadAsync(jobId, systemId, workloadName).ConfigureAwait(false);

            if (workload == null)
            {
                throw new NotFoundException($"Workload '{workloadName}' for system '{systemId}' was not found.");
            }

            // The workload's Projections serve as its steps, so the step lookups below search this
            // list.
            return workload.Projections;
        }

        /// <inheritdoc />
        public async Task<Step> FindWorkloadStepAsync(int jobId, string systemId, string workloadName, int stepNumber)
        {
            var steps = await FindWorkloadStepsAsync(jobId, systemId, workloadName).ConfigureAwait(false);

            // A null step list throws NotFoundException, while an unknown step number only yields
            // null from the next line.
            if (steps == null)
            {
                throw new NotFoundException($"Workload '{workloadName}' steps for system '{systemId}' were not found.");
            }

            // The first step with a matching number is returned; for steps numbered 1 to 3, asking
            // for step 5 returns null.
            return steps.FirstOrDefault(x => x.StepNumber == stepNumber);
        }

        /// <inheritdoc />
        public async Task<IPagedList<Predictor.Models.Results.Workload.Resource>> GetAllResourcesForStepAsync(
            int jobId,
            string systemId,
            string workloadName,
            int stepNumber,
            PagingConstraints paging,
            SortingConstraints sorting = null
        )
        {
            // Query ignores the paging and sorting arguments it receives and returns every
            // resource of the step, leaving paging and sorting to PagedList.CreateAsync.
            async Task<IList<Predictor.Models.Results.Workload.Resource>> Query(PagingConstraints p, SortingConstraints s)
            {
                var step = await FindWorkloadStepAsync(jobId, systemId, workloadName, stepNumber).ConfigureAwait(false);
                // Only IoBreakdown entries contribute, and their resource lists are flattened into
                // one list; two IO breakdowns holding 3 and 2 resources give 5 entries.
                return step.Breakdowns.OfType<IoBreakdown>().SelectMany(x => x.Resources).ToList();
            }

            // Size runs the full query again and counts the result, so the step is loaded once for
            // the items and once more for the total.
            async Task<long> Size() => (await Query(null, null).ConfigureAwait(false)).Count;

            return await PagedList.CreateAsync(Query, Size, paging, sorting).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public Task<CpuResult> FindCpuAsync(int jobId, string systemId)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            // The CPU store returns a single result for the system under this job id.
            return _cpuResultStore.GetAllForSystemAsync(jobId, systemId);
        }

        /// <inheritdoc />
        public Task<IList<IoResult>> GetAllIoAsync(int jobId, string systemId)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            return _ioResultStore.GetAllForSystemAsync(jobId, systemId);
        }

        /// <inheritdoc />
        public Task<IoResult> FindIoByNameAsync(int jobId, string systemId, string name)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            return _ioResultStore.FindByNameForSystemAsync(jobId, systemId, name);
        }

        /// <inheritdoc />
        public async Task<IPagedList<IoResult>> GetAllIoAsync(int jobId, string systemId, PagingConstraints paging, SortingConstraints sorting = null)
        {
            // Query loads every IO result for the system and checks the requested paging against
            // that count before returning the whole list.
            async Task<IList<IoResult>> Query(PagingConstraints p, SortingConstraints s)
            {
                // Paging is validated against the loaded results.
                var results = await GetAllIoAsync(jobId, systemId).ConfigureAwait(false);
                // When called from Size, the paging constraints passed here are null.
                _pagingValidator.Validate(results.Count, p);
                return results;
            }

            async Task<long> Size()
            {
                // Size reloads the full list to count it, so each paged request reads the store
                // twice.
                var queryableResults = await Query(null, null).ConfigureAwait(false);
                return queryableResults.Count;
            }

            return await PagedList.CreateAsync(Query, Size, paging, sorting).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public Task<IList<SystemResult>> FindAdviceByJobIdAsync(int jobId) => _adviceStore.FindByJobIdAsync(jobId);

        /// <inheritdoc />
        public Task<IList<Group>> GetAllGroupsAsync(int jobId, string systemId)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            return _resultStore.FindGroupsBySystemAsync(jobId, systemId);
        }

        /// <inheritdoc />
        public Task<Group> FindGroupByNameAsync(int jobId, string systemId, string name)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            return _resultStore.FindGroupByNameAsync(jobId, systemId, name);
        }

        /// <inheritdoc />
        public Task<IList<Metric>> GetAllMetricsForGroupAsync(int jobId, string systemId, string groupName)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (string.IsNullOrEmpty(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }

            return _resultStore.GetAllMetricsForGroupAsync(jobId, systemId, groupName);
        }

        /// <inheritdoc />
        public Task<IList<Note>> FindNotesByJobIdAsync(int jobId, FilteringConstraints<Note> filter = null, SortingConstraints sorting = null)
            => _resultStore.FindNotesByJobIdAsync(jobId, q => q.Where(filter).OrderBy(sorting));

        /// <inheritdoc />
        public Task<Result> DeleteByIdAsync(int id) => _store.DeleteAsync(id);

        /// <inheritdoc />
        public async Task<string> GetModelInputAsync(Shared.Models.System system, IInterval interval, string workloadSet = null)
        {
            // The trace is written before the null checks, so system?.Id keeps a null system from
            // failing in the log call itself.
            _logger.LogTrace($"Getting Model Input for system '{system?.Id}', interval '{interval}'.");
            if (system == null) { throw new ArgumentNullException(nameof(system)); }
            if (interval == null) { throw new ArgumentNullException(nameof(interval)); }

            // Stored input is looked up only when a workload set is given; without one, the
            // analytic service is always called and nothing is saved.
            if (!string.IsNullOrEmpty(workloadSet))
            {
                // A stored copy is keyed by system id, workload set and the interval as passed,
                // not the adjusted one.
                var stored = await _store.FindModelInputAsync(system.Id, workloadSet, interval).ConfigureAwait(false);
                if (stored != null)
                {
                    return stored;
                }
            }

            // Only the analytic request uses the adjusted interval; the store lookup, the save and
            // the virtual machine lookup all use the original interval.
            var modifiedInterval = _intervalService.Apply(interval);
            // The analytic service is queried by system name, while the ids written into the JSON
            // come from the system and virtual machine records.
            var modelInputResult = await _analyticService.GetModelInputAsync(system.Name, modifiedInterval, workloadSet).ConfigureAwait(false);
            if (!modelInputResult.Succeeded)
            {
                var ex = modelInputResult.Exception();
                _logger.LogDebug($"Getting Model Input for system '{system.Id}' failed.", ex);
                // A failed analytic call is rethrown as the exception carried by its result, so
                // callers see an exception rather than a failed Result.
                throw ex;
            }

            // The analytic value must be a JSON object, or JObject.Parse throws.
            var obj = JObject.Parse(modelInputResult.Value);
            // Each nesting level is optional: a missing property or one of the wrong JSON type
            // skips the rest of that branch without error, and the input is still returned.
            if (obj.TryGetValue("system_definition", out var sysToken))
            {
                if (sysToken is JObject sysObj)
                {
                    // JObject.Add throws if the object already has a "guid" property.
                    sysObj.Add("guid", system.Id);
                    // Virtual machine ids are added only for host systems; other systems just get
                    // their own id.
                    if (system.IsHostSystem())
                    {
                        // Virtual machines are loaded for the original interval before the JSON is
                        // checked for a VMware section, so they are fetched even when there is
                        // nothing to match.
                        var vms = await _systemService.GetVirtualMachinesForSystemAsync(system.Id, interval).ConfigureAwait(false);
                        if (sysObj.TryGetValue("vmware_definition", out var vmDefToken))
                        {
                            if (vmDefToken is JObject vmDefObj && vmDefObj.TryGetValue("vmware_vm", out var vmToken))
                            {
                                if (vmToken is JArray vmArray)
                                {
                                    foreach (var vmItemToken in vmArray)
                                    {
                                        if (vmItemToken is JObject vmItemObj && vmItemObj.TryGetValue("vmName", out var vmNameToken))
                                        {
                                            var vmName = vmNameToken.Value<string>();
                                            // Names match without regard to case, so "web01" in
                                            // the JSON matches a machine named "WEB01"; if two
                                            // machines share a name, the first one wins.
                                            var vm = vms.FirstOrDefault(x => string.Equals(vmName, x.Name, StringComparison.OrdinalIgnoreCase));
                                            if (vm != null)
                                            {
                                                vmItemObj.Add("guid", vm.Id);
                                            }
                                            else
                                            {
                                                _logger.LogError($"Could not find vm '{vmName}' for system '{system.Id}'.  Unable to add guid to model input.");
                                                // An unmatched machine still gets a "guid" property
                                                // with a null value, so every entry that has a
                                                // vmName ends up with a guid key.
                                                vmItemObj.Add("guid", null);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The result is written without indentation or line breaks, and that compact form is
            // both stored and returned.
            var modelInput = obj.ToString(formatting: Formatting.None);

            if (!string.IsNullOrEmpty(workloadSet))
            {
                // The freshly built input is saved under the system id, workload set and original
                // interval, so the lookup above can return it next time.
                var addResult = await _store
                    .SaveModelInputAsync(modelInput, system.Id, workloadSet, interval)
                    .ConfigureAwait(false);
                if (!addResult.Succeeded)
                {
                    // A failed save is only logged as a warning; the input is still returned.
                    _logger.LogWarning($"Failed to save Model Input for system '{system.Id}', workload set '{workloadSet}' and interval '{interval}'.", addResult.Exception());
                }
            }

            return modelInput;
        }
    }
}
