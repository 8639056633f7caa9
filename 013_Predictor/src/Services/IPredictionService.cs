/*
 * Declares the asynchronous operations for predictions and their results. Predictions can be read,
 * updated and deleted by id or by job id. Most result reads are keyed by a job id and a system id,
 * then narrowed by workload name, step number, IO name or group name. The members for model input,
 * solving and model construction take models rather than ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Core;
using Core.Filtering;
using Core.Paging;
using Core.Sorting;
using Microsoft.Extensions.Logging;
using Predictor.Models;
using Predictor.Models.Plan;
using Predictor.Models.Results;
using Predictor.Models.Results.Workload;
using Shared.Models;
using Shared.Services.Constraints;
using Step = Predictor.Models.Results.Workload.Step;

namespace Predictor.Services
{
    public interface IPredictionService
    {
        Task<PredictionResult> GetResultForJobAsync(int jobId);
        Task<Prediction> FindByIdAsync(int id);
        Task<Result> UpdateAsync(Prediction prediction);
        Task<IList<WorkloadResult>> GetAllWorkloadsAsync(int jobId, string systemId);
        Task<IList<WorkloadResult>> GetRiskForAllWorkloadsAsync(int jobId, string systemId);
        Task<WorkloadResult> FindWorkloadAsync(int jobId, string systemId, string workloadName);
        Task<IList<Step>> FindWorkloadStepsAsync(int jobId, string systemId, string workloadName);
        Task<Step> FindWorkloadStepAsync(int jobId, string systemId, string workloadName, int stepNumber);
       
        /// <summary>
        /// Resource is written with its full namespace, so the return type is fixed to the workload
        /// results Resource. Paging is required here, while sorting is optional and defaults to
        /// null.
        /// </summary>
        Task<IPagedList<Predictor.Models.Results.Workload.Resource>> GetAllResourcesForStepAsync(int jobId, string systemId, string workloadName, int stepNumber,
            PagingConstraints paging, SortingConstraints sorting = null);
        Task<CpuResult> FindCpuAsync(int jobId, string systemId);
        Task<IList<IoResult>> GetAllIoAsync(int jobId, string systemId);
        /// <summary>
        /// An overload of GetAllIoAsync that adds required paging and optional sorting and returns
        /// a paged list instead of the full list.
        /// </summary>
        Task<IPagedList<IoResult>> GetAllIoAsync(int jobId, string systemId, 
            PagingConstraints paging, SortingConstraints sorting = null);
        Task<IoResult> FindIoByNameAsync(int jobId, string systemId, string name);
        Task<IList<SystemResult>> FindAdviceByJobIdAsync(int jobId);
        Task<IList<Group>> GetAllGroupsAsync(int jobId, string systemId);
        Task<Group> FindGroupByNameAsync(int jobId, string systemId, string name);
        Task<IList<Metric>> GetAllMetricsForGroupAsync(int jobId, string systemId, string groupName);
        Task<Result> DeleteByIdAsync(int id);
        Task<Prediction> GetByJobIdAsync(int jobId);
        /// <summary>
        /// This takes a system model and an interval instead of a job id, and the workload set name
        /// is optional and defaults to null.
        /// </summary>
        Task<string> GetModelInputAsync(Shared.Models.System system, IInterval interval, string workloadSet = null);
        /// <summary>
        /// This takes a whole plan rather than a plan id and returns a Result carrying an int.
        /// logLevel is a nullable LogLevel that defaults to null.
        /// </summary>
        Task<Result<int>> SolveAsync(PredictionPlan plan, LogLevel? logLevel = default);
        /// <summary>
        /// The filter and sorting parameters both default to null.
        /// </summary>
        Task<IList<Note>> FindNotesByJobIdAsync(int jobId, FilteringConstraints<Note> filter = null, SortingConstraints sorting = null);
        Task<Result> ConstructModelAsync(Prediction prediction);
    }
}
