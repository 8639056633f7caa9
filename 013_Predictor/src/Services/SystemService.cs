/*
 * Extends the shared system service with job-scoped lookups, default time periods from the
 * analytics service, thread speedup factors and a model-input cache reset. Store-backed methods
 * return the store's task directly without awaiting it. The two time-period methods validate their
 * arguments, call the analytics service, and on failure log the error and then rethrow it.
 */
using Core.Api.Controllers.Query;
using Core.Exceptions;
using Core.Extensions;
using Core.Paging;
using Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Predictor.Models;
using Predictor.Models.Hardware;
using Predictor.Stores;
using Shared.Configuration;
using Shared.Services.Cache;
using Shared.Services.Constraints;
using Shared.Services.Validation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Predictor.Services
{
    public class SystemService : Shared.Services.SystemService, ISystemService
    {
        private readonly ISystemStore _store;
        private readonly IAnalyticService _analyticService;
        private readonly ILogger<SystemService> _logger;

        public SystemService(ISystemStore store, IPagingValidator validator, IAnalyticService analyticService,
            IIntervalValidator intervalValidator, ISystemCache cache, ISettingsStore settingsStore, IFilterParser parser,
            IOptionsSnapshot<CacheOptions> options, ILoggerFactory loggerFactory)
            : base(store, validator, analyticService, intervalValidator, cache, settingsStore, parser, options, loggerFactory)
        {
            // The store and analytic service also go to the base class; this class keeps its own
            // references for the members below.
            _store = store ?? throw new ArgumentNullException(nameof(store));
            _analyticService = analyticService ?? throw new ArgumentNullException(nameof(analyticService));
            // If loggerFactory is null, the ?. yields null and the ?? reports it as
            // ArgumentNullException.
            _logger = loggerFactory?.CreateLogger<SystemService>() ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <summary>
        /// jobId is not checked, so any int, including zero or a negative value, goes straight to
        /// the store.
        /// </summary>
        public Task<IList<Shared.Models.System>> GetAllForJobAsync(int jobId)
        {
            return _store.FindByJobIdAsync(jobId);
        }

        public Task<Shared.Models.System> FindByIdForJobAsync(string id, int jobId)
        {
            // An empty id is also reported as ArgumentNullException, not ArgumentException.
            if (string.IsNullOrEmpty(id))
                throw new ArgumentNullException(nameof(id));

            return _store.FindByIdForJobAsync(id, jobId);
        }

        public async Task<DefaultTimePeriod> GetDefaultTimePeriodForSystemAsync(string id, IInterval interval, long? pointSize)
        {
            // The trace is written before validation, so calls with a null or empty id are still
            // logged.
            _logger.LogTrace($"Getting default time period for system '{id}'.");

            if (string.IsNullOrEmpty(id))
                throw new ArgumentNullException(nameof(id));

            if (interval == null)
                throw new ArgumentNullException(nameof(interval));

            // FindByIdAsync comes from the base class. A null result here becomes
            // NotFoundException rather than being returned.
            var system = await FindByIdAsync(id);

            if (system == null)
                throw new NotFoundException($"System '{id}' was not found.");

            // The analytics call is keyed by the system's Name, not its id, and a null pointSize
            // is passed on unchanged.
            var result = await _analyticService.GetDefaultTimePeriodAsync(system.Name, interval, pointSize);

            // A failed result is logged with its exception and that exception is then thrown, so
            // failures never come back as a value.
            if (result.Succeeded == false)
            {
                _logger.LogError($"Automated Analytics returned error getting default time period for system '{id}', interval '{interval}' and point size '{pointSize}'.", result.Exception());

                throw result.Exception();
            }

            return result.Value;
        }

        /// <summary>
        /// Follows the same flow as the system variant but has no system lookup: the group name
        /// goes straight to the analytics service.
        /// </summary>
        public async Task<DefaultTimePeriod> GetDefaultTimePeriodForGroupAsync(string groupName, IInterval interval, long? pointSize = null)
        {
            _logger.LogTrace($"Getting default time period for group '{groupName}'.");

            if (string.IsNullOrEmpty(groupName))
                throw new ArgumentNullException(nameof(groupName));

            if (interval == null)
                throw new ArgumentNullException(nameof(interval));

            var result = await _analyticService.GetDefaultTimePeriodForGroupAsync(groupName, interval, pointSize);

            if (result.Succeeded == false)
            {
                _logger.LogError($"Automated Analytics returned error getting default time period for group '{groupName}', interval '{interval}' and point size '{pointSize}'.", result.Exception());

                throw result.Exception();
            }

            return result.Value;
        }

        /// <summary>
        /// Returns the factor list for one thread count. The overload below returns lists keyed by
        /// int for the whole platform.
        /// </summary>
        public Task<IReadOnlyList<decimal>> GetThreadSpeedupFactorsAsync(PlatformType platform, int threadsPerCore)
        {
            _logger.LogTrace($"Getting speedup factors for platform '{platform}' and '{threadsPerCore}' threads.");

            return _store.GetThreadSpeedupFactorsAsync(platform, threadsPerCore);
        }

        public Task<IReadOnlyDictionary<int, IReadOnlyList<decimal>>> GetThreadSpeedupFactorsAsync(PlatformType platform)
        {
            _logger.LogTrace($"Getting speedup factors for platform '{platform}'.");

            return _store.GetThreadSpeedupFactorsAsync(platform);
        }

        public Task<IList<PlatformType>> GetThreadSpeedupFactorPlatformsAsync()
        {
            _logger.LogTrace("Getting speedup factor platforms.");

            return _store.GetThreadSpeedupFactorPlatformsAsync();
        }

        /// <summary>
        /// The store's Core.Result&lt;int&gt; is returned unawaited; this method inspects neither
        /// its success nor its value.
        /// </summary>
        public Task<Core.Result<int>> ClearSystemModelInputCacheAsync()
        {
            _logger.LogTrace("Clearing system model input cache.");

            return _store.ClearSystemModelInputCache();
        }
    }
}
