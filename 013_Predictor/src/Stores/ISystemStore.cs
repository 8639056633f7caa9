/*
 * Extends the shared system store and a generic store of systems keyed by string. It adds
 * job-scoped system reads, thread speedup factor lookups per platform, and clearing of the model
 * input cache.
 */
using Core;
using Core.Stores;
using Predictor.Models.Hardware;
using Shared.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Predictor.Stores
{
    /// <summary>
    /// The generic base fixes the key type to string and the model to Shared.Models.System.
    /// </summary>
    public interface ISystemStore : Shared.Stores.ISystemStore,
        IGenericStore<string, Shared.Models.System>
    {
        Task<IList<Shared.Models.System>> FindByJobIdAsync(int jobId,
         CancellationToken cancellationToken = default(CancellationToken));
        Task<Shared.Models.System> FindByIdForJobAsync(string systemId, int jobId,
            CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// This overload returns the factors for one threads-per-core value, and the next returns
        /// all factors for a platform keyed by int.
        /// </summary>
        Task<IReadOnlyList<decimal>> GetThreadSpeedupFactorsAsync(PlatformType platform, int threadsPerCore,
            CancellationToken cancellationToken = default);

        Task<IReadOnlyDictionary<int, IReadOnlyList<decimal>>> GetThreadSpeedupFactorsAsync(PlatformType platform,
            CancellationToken cancellationToken = default);

        Task<IList<PlatformType>> GetThreadSpeedupFactorPlatformsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Clearing returns a Result carrying an int.
        /// </summary>
        Task<Result<int>> ClearSystemModelInputCache(CancellationToken cancellationToken = default);
    }
}
