using Core.Filtering;
using Hal;
using Predictor.Api.Controllers.Query;
using Predictor.Api.ViewModels.Plan;
using Predictor.Models.Plan;
using System.Collections.Generic;
using Core.Api.Controllers.Query;

namespace Predictor.Api.ViewModels.Plan
{
    /// <summary>
    /// Factory of view models for the api <see cref="IPredictionPlansController"/> implementation.
    /// </summary>
    public interface IPlanModelFactory
    {
        /// <summary>
        /// Parses a given view model to a prediction plan model.
        /// </summary>
        /// <param name="viewModel">View model to parse.</param>
        /// <param name="existing">Existing prediction plan to modify in place.</param>
        /// <returns>Prediction Plan</returns>
        PredictionPlan Parse(EditPredictionPlanViewModel viewModel, PredictionPlan existing = null);
        /// <summary>
        /// Creates models from the models.
        /// </summary>
        /// <param name="model">Model to create view model from.</param>
        /// <returns>Created view model.</returns>
        PredictionPlanViewModel Create(PredictionPlan model);
        /// <summary>
        /// Creates a collection of view models from the specified plans.
        /// </summary>
        /// <param name="plans">Models representing the plans.</param>
        /// <param name="parameters">Parameters given by the query.</param>
        /// <returns>Created view model collection.</returns>
        ResourceCollection<PredictionPlanOverviewViewModel> Create(IEnumerable<PredictionPlan> plans, PredictionPlanParameters parameters);
        /// <summary>
        /// Parses request filter parameters to generate a filtering constraint.
        /// </summary>
        /// <param name="parameters">Parameters given by the request query.</param>
        /// <returns>Constraint to use for filtering.</returns>
        FilteringConstraints<PredictionPlan> Parse<TViewModel>(IFilterParameters parameters);

        /// <summary>
        /// Parses a given view model to an Demand Plan model.
        /// </summary>
        /// <param name="viewModel">View model to parse.</param>
        /// <returns>Demand Plan</returns>
        DemandPlan Parse(DemandPlanViewModel viewModel);
    }
}
