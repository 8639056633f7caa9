/*
 * Builds a prediction plan from a demand plan and returns it wrapped in a Result.
 */
using System.Threading.Tasks;
using Core;
using Predictor.Models.Plan;

namespace Predictor.Services {
    public interface IDemandPlanService {
        Task<Result<PredictionPlan>> CreatePlanFromDemandsAsync(DemandPlan plan);
    }
}
