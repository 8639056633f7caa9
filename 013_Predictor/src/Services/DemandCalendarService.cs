using Core;
using Core.Extensions;
using Core.Filtering;
using Core.Sorting;
using Core.Stores;
using Microsoft.Extensions.Logging;
using Predictor.Models.Calendar;
using Predictor.Stores.Calendar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Predictor.Services
{
    /// <summary>
    /// This is a thin pass-through to the demand store. Ids are not checked here, and the store's
    /// Result is returned without inspection.
    /// </summary>
    public class DemandCalendarService : IDemandCalendarService
    {
        private readonly IDemandStore _store;
        private readonly ILogger<DemandCalendarService> _logger;

        public DemandCalendarService(IDemandStore store, ILogger<DemandCalendarService> logger)
        {
            _store = store ?? throw new ArgumentNullException(nameof(store));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public Task<IList<Demand>> GetAllDemandsAsync()
        {
            _logger.LogTrace("Getting all calendar demands.");
            return _store.GetAllAsync();
        }

        public Task<IList<Demand>> FindAsync(FilteringConstraints<Demand> filtering = null, SortingConstraints sorting = null)
        {
            _logger.LogTrace("Finding calendar demands.");
            return _store.FindAsync(q => q.Where(filtering).OrderBy(sorting));
        }

        /// <summary>
        /// Finds the <see cref="Demand"/> by its Id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>
        ///     The <see cref="Demand"/> if it is found, null otherwise.
        /// </returns>
        public Task<Demand> FindDemandByIdAsync(int id)
        {
            _logger.LogTrace($"Finding Demand '{id}'.");
            return _store.FindByIdAsync(id);
        }

        /// <summary>
        /// Creates the specified <paramref name="demand"/> in the store asynchronously.
        /// </summary>
        /// <param name="demand">The <see cref="Demand"/> to create.</param>
        /// <returns>
        /// The <see cref="Task"/> that represents the asynchronous operation, containing the creation <see cref="Result"/>.
        /// </returns>
        /// <remarks>
        /// Called to turn the <paramref name="demand"/> into a record in the underlying store.
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="demand"/> is null.
        /// </exception>
        public Task<Result> CreateDemandAsync(Demand demand)
        {
            if (demand == null)
            {
                throw new ArgumentNullException(nameof(demand));
            }

            // The demand is checked before logging because the log reads demand.Name.
            _logger.LogTrace($"Creating demand '{demand.Name}'.");
            return _store.CreateAsync(demand);
        }

        /// <summary>
        /// Deletes the <see cref="Demand"/> with the specified <paramref name="id"/> from the store asynchronously.
        /// </summary>
        /// <param name="id">Defines the id of the <see cref="Demand"/> to delete.</param>
        /// <returns>
        /// The <see cref="Task"/> that represents the asynchronous operation, containing the deletion <see cref="Result"/>.
        /// </returns>
        /// <remarks>
        /// Called to delete the <see cref="Demand"/> from the underlying store.
        /// </remarks>
        public Task<Result> DeleteDemandByIdAsync(int id)
        {
            _logger.LogTrace($"Deleting demand '{id}'.");
            // The id is not checked here, so an unknown or non-positive id is left to the store to
            // handle.
            return _store.DeleteAsync(id);
        }

        /// <summary>
        /// Updates the specified <paramref name="demand"/> in the store.
        /// </summary>
        /// <param name="demand">The <see cref="Demand"/> to update.</param>
        /// <returns>
        /// The <see cref="Task"/> that represents the asynchronous operation, containing the update <see cref="Result"/>.
        /// </returns>
        /// <remarks>
        /// Called to update the stored data for an <paramref name="demand"/> in the underlying store.
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="demand"/> is null.
        /// </exception>
        public Task<Result> UpdateDemandAsync(Demand demand)
        {
            if (demand == null)
            {
                throw new ArgumentNullException(nameof(demand));
            }

            // This follows the same order as create: the null check must come first because the
            // log reads demand.Id.
            _logger.LogTrace($"Updating demand '{demand.Id}'.");
            return _store.UpdateAsync(demand);
        }
    }
}
