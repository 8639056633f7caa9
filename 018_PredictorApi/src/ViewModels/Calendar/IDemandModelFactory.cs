using Core.Filtering;
using Core.Sorting;
using Hal;
using Predictor.Api.Controllers.Query;
using Predictor.Api.ViewModels.Calendar;
using Predictor.Models.Calendar;
using System.Collections.Generic;
using Core.Api.Controllers.Query;

namespace Predictor.Api.ViewModels.Calendar
{
    /// <summary>
    /// Factory of view models for the api <see cref="IDemandsController"/> implementation.
    /// </summary>
    public interface IDemandModelFactory
    {
        /// <summary>
        /// Creates models from the models.
        /// </summary>
        /// <param name="model">Model to create view model from.</param>
        /// <returns>Created view model.</returns>
        DemandViewModel Create(Demand model);
        /// <summary>
        /// Creates a collection of view models from the specified workloads.
        /// </summary>
        /// <param name="demands">Models representing the workloads.</param>
        /// <param name="parameters">Parameters given by the query.</param>
        /// <returns>Created view model collection.</returns>
        ResourceCollection<DemandViewModel> Create(IEnumerable<Demand> demands, DemandParameters parameters);
        /// <summary>
        /// Parses a given view model to an Daily Demand model.
        /// </summary>
        /// <param name="viewModel">View model to parse.</param>
        /// <param name="existing">Existing demand to modify in place.</param>
        /// <returns>Daily Demand Model</returns>
        Demand Parse(EditDemandViewModel viewModel, Demand existing = null);
        /// <summary>
        /// Parses request filter parameters to generate a filtering constraint.
        /// </summary>
        /// <param name="parameters">Parameters given by the request query.</param>
        /// <returns>Constraint to use for filtering.</returns>
        FilteringConstraints<Demand> Parse(IFilterParameters parameters);
        /// <summary>
        /// Parses sort parameters into a sorting constraint.
        /// </summary>
        /// <param name="parameters">Parameters to parse.</param>
        /// <returns>Sorting constraints.</returns>
        SortingConstraints ParseSort(ISortParameters parameters);
    }
}
