using Hal;
using Predictor.Api.Controllers.Query;
using Predictor.Api.ViewModels.Systems;
using Predictor.Models;
using Predictor.Models.Hardware;
using Shared.Api.ViewModels.Systems;
using System.Collections.Generic;

namespace Predictor.Api.ViewModels.Systems
{
    /// <summary>
    /// Factory of view models for the api <see cref="PlatformsController"/> implementation.
    /// </summary>
    public interface ISystemModelFactory
    {
        /// <summary>
        /// Creates a collection of view models from the specified systemsViews.
        /// </summary>
        /// <param name="platforms">Model representing the platform types.</param>
        /// <returns>Created view model collection.</returns>
        ResourceCollection<SpeedupFactorPlatformViewModel> Create(IList<PlatformType> platforms);
        /// <summary>
        /// Creates a collection of view models from the specified systems.
        /// </summary>
        /// <param name="systems">models</param>
        /// <param name="jobId">job id</param>
        /// <returns>systemOverview Collection</returns>
        ResourceCollection<SystemViewModel> Create(IEnumerable<Shared.Models.System> systems, int jobId);
        /// <summary>
        /// Creates a view model from the specified system.
        /// </summary>
        /// <param name="system">Model representing the system.</param>
        /// <param name="jobId">job id</param>
        /// <returns>Created view model.</returns>
        SystemViewModel Create(Shared.Models.System system, int jobId);
        /// <summary>
        /// Creates a collection of view models from the given platform type  and matching enumeration of factors.
        /// </summary>
        /// <param name="factors">Dictionary of speedup factor collections.</param>
        /// <param name="platform">Platform Type.</param>
        /// <returns>Collection of speedup factor view models.</returns>
        ResourceCollection<SpeedupFactorThreadViewModel> Create(IReadOnlyDictionary<int, IReadOnlyList<decimal>> factors, PlatformType platform);
        /// <summary>
        /// Creates a collection of view models from the given factors, platform type and number of threads per core.
        /// </summary>
        /// <param name="factors">Matching enumeration of factors to map to the view models.</param>
        /// <param name="platform">Platform Type.</param>
        /// <param name="threadsPerCore">Number of threads per core.</param>
        /// <returns>Collection of speedup factor view models.</returns>
        ResourceCollection<decimal> Create(IReadOnlyList<decimal> factors, PlatformType platform, int threadsPerCore);
        /// <summary>
        /// Creates a collection of view models from the given platform type and matching enumeration of threads.
        /// </summary>
        /// <param name="threads">Matching enumeration of (overview) threads to map to the view models.</param>
        /// <param name="platform">Platform Type.</param>
        /// <returns>Collection of speedup factor thread overviews.</returns>
        ResourceCollection<SpeedupFactorThreadOverviewViewModel> Create(IEnumerable<int> threads, PlatformType platform);
        /// <summary>
        /// Creates a default time period view model from the default time period and parameters.
        /// </summary>
        /// <param name="time">Default time period.</param>
        /// <param name="systemId">Id of the system.</param>
        /// <param name="parameters">Parameters.</param>
        /// <returns>Default time period view model.</returns>
        DefaultTimePeriodViewModel Create(DefaultTimePeriod time, string systemId, GetDefaultTimePeriodParameters parameters);
   }
}
