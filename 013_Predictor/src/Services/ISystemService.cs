/*
 * Extends the shared system service with job-scoped system lookups, default time periods for a
 * system or group, thread speedup factors per platform, and clearing of a model input cache.
 */
using Core;
using Predictor.Models;
using Predictor.Models.Hardware;
using Shared.Models;
using Shared.Services.Constraints;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Predictor.Services
{
    /// <summary>
    /// The base is written as Shared.Services.ISystemService because it has the same simple name as
    /// this interface.
    /// </summary>
    public interface ISystemService : Shared.Services.ISystemService
    {
        Task<IList<Shared.Models.System>> GetAllForJobAsync(int jobId);
        Task<Shared.Models.System> FindByIdForJobAsync(string id, int jobId);
        /// <summary>
        /// pointSize is required, though nullable, for a system, but it defaults to null in the
        /// group overload below.
        /// </summary>
        Task<DefaultTimePeriod> GetDefaultTimePeriodForSystemAsync(string id, IInterval interval, long? pointSize);
        Task<DefaultTimePeriod> GetDefaultTimePeriodForGroupAsync(string groupName, IInterval interval, long? pointSize = null);
        /// <summary>
        /// This overload returns the factors for one platform and threads-per-core value. The next
        /// one returns all factors for a platform as lists keyed by int.
        /// </summary>
        Task<IReadOnlyList<decimal>> GetThreadSpeedupFactorsAsync(PlatformType platform, int threadsPerCore);
        Task<IReadOnlyDictionary<int, IReadOnlyList<decimal>>> GetThreadSpeedupFactorsAsync(PlatformType platform);
        Task<IList<PlatformType>> GetThreadSpeedupFactorPlatformsAsync();
        Task<Result<int>> ClearSystemModelInputCacheAsync();
    }
}
