/*
 * Declares asynchronous persistence for predictions. Predictions can be found, updated and deleted
 * by id, found by job id or plan id, and created for a plan. Their job id can be set, and their
 * plan read back. Model input strings are saved and found under a key of system id, workload set
 * and interval.
 */
using Core;
using Core.Stores;
using Predictor.Models;
using Predictor.Models.Plan;
using Shared.Services.Constraints;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Predictor.Stores
{
    public interface IPredictionStore
        : IBaseStore
    {
        Task<Prediction> FindByIdAsync(int id, CancellationToken cancellationToken = default(CancellationToken));
        Task<Result> DeleteAsync(int id, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// This links a prediction id to a job id and returns only a Result, not the prediction.
        /// </summary>
        Task<Result> SetJobId(int predictionId, int jobId, CancellationToken cancellationToken = default(CancellationToken));
        Task<Prediction> FindByJobIdAsync(int jobId, CancellationToken cancellationToken = default(CancellationToken));
        Task<Result> UpdateAsync(Prediction model, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Creation is keyed by a plan id and returns a Result carrying the new Prediction.
        /// </summary>
        Task<Result<Prediction>> CreateForPlanAsync(int planId, CancellationToken cancellationToken = default);
        /// <summary>
        /// This is the read side of SaveModelInputAsync below, and it uses the same system id,
        /// workload set and interval key.
        /// </summary>
        Task<string> FindModelInputAsync(string systemId, string workloadSet, IInterval interval, CancellationToken cancellationToken = default);
        Task<Result> SaveModelInputAsync(string modelInput, string systemId, string workloadSet, IInterval interval, CancellationToken cancellationToken = default);
        Task<IList<Prediction>> FindByPlanIdAsync(int planId, CancellationToken cancellationToken = default);
        /// <summary>
        /// This takes the prediction model itself rather than an id.
        /// </summary>
        Task<PredictionPlan> GetPlanAsync(Prediction model, CancellationToken cancellationToken = default);
    }
}
