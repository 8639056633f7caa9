/*
 * Declares the prediction plan store as a generic store with int keys and no members of its own.
 */
using Core.Stores;
using Predictor.Models.Plan;

namespace Predictor.Stores.Plan
{
    public interface IPredictionPlanStore : IGenericStore<int, PredictionPlan>
    {
    }
}
