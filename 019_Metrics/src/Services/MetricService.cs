/*
 * Serves metric groups, metric lists, metric data, data availability and high resolution calendars
 * for a system. It resolves the system id through the system service, then queries the analytics
 * service by the system's name. Every public method validates its arguments before any lookup.
 * Most of them turn a missing system, group or metric into NotFoundException. When an analytics
 * call fails or returns no data, the service reloads the group list to tell a missing group or
 * metric apart from a real failure, and only then rethrows the analytics error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Exceptions;
using Core.Extensions;
using Microsoft.Extensions.Logging;
using Metrics.Models;
using Shared.Models;
using Shared.Models.Metrics;
using Shared.Services;
using Shared.Services.Constraints;
using Shared.Services.Validation;
using S = Shared.Models.System;

namespace Metrics.Services
{
    public class MetricService : IMetricService
    {
        #region Declarations

        private readonly ISystemService _systemService;
        private readonly IAnalyticService _analyticService;
        private readonly IIntervalValidator _intervalValidator;
        private readonly ILogger<IMetricService> _logger;

        #endregion

        #region Constructors

        /// <summary>
        /// All four dependencies are required; a null one throws ArgumentNullException at
        /// construction rather than on first use.
        /// </summary>
        public MetricService(
            ISystemService systemService,
            IAnalyticService analyticService,
            IIntervalValidator intervalValidator,
            ILogger<IMetricService> logger)
        {
            _systemService = systemService ?? throw new ArgumentNullException(nameof(systemService));
            _analyticService = analyticService ?? throw new ArgumentNullException(nameof(analyticService));
            _intervalValidator = intervalValidator ?? throw new ArgumentNullException(nameof(intervalValidator));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #endregion

        #region IMetricService

        /// <summary>
        /// Resolves the system first, so an unknown id fails with NotFoundException before
        /// analytics is queried; an empty id throws ArgumentNullException, not ArgumentException.
        /// </summary>
        public async Task<IList<MetricGroupDetail>> GetAllMetricGroupsAsync(string systemId)
        {
            _logger.LogTrace("Getting all metric groups.");

            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            var system = await _systemService.FindByIdAsync(systemId);
            if (system == null)
            {
                _logger.LogDebug($"System '{systemId}' was not found.");
                throw new NotFoundException($"System '{systemId}' was not found.");
            }

            return await GetAllMetricGroupsBySystemAsync(system);
        }

        /// <summary>
        /// Shared by the public group lookups and the missing-metric checks; it takes an already
        /// resolved system, so callers that hold one avoid a second system lookup.
        /// </summary>
        private async Task<IList<MetricGroupDetail>> GetAllMetricGroupsBySystemAsync(S system)
        {
            // Get metrics types from analytics
            var result = await _analyticService.GetGroupsAndMetricsForSystemAsync(system.Name);
            // On failure the result's exception is logged and rethrown, so callers never receive a
            // group list from a failed call.
            if (!result.Succeeded)
            {
                var e = result.Exception();
                _logger.LogDebug($"Failed to get supported groups and metrics for system '{system.Id}'.", e);
                throw e;
            }

            // Only the first group with a null or empty name is removed; if analytics returns
            // groups named "", "Cpu" and "Disk", callers get Cpu and Disk. The list is changed in
            // place and returned as is.
            var group = result.Value.FirstOrDefault(x => string.IsNullOrEmpty(x.Name));
            if (group != null)
            {
                _logger.LogDebug($"Removing {group.Metrics.Count} metrics found without a group.");
                result.Value.Remove(group);
            }

            return result.Value;
        }

        /// <summary>
        /// Delegates to FindGroupByNameAsync, which also resolves the system, so an unknown system
        /// and an unknown group both surface as NotFoundException; the group's own Metrics list is
        /// returned.
        /// </summary>
        public async Task<IList<Models.Metric>> GetAllForMetricGroupAsync(string systemId, string groupName)
        {
            _logger.LogTrace($"Getting all metrics for group '{groupName}' and system '{systemId}'.");

            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (string.IsNullOrEmpty(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }

            var group = await FindGroupByNameAsync(systemId, groupName);
            if (group == null)
            {
                _logger.LogDebug($"Group '{groupName}' for system '{systemId}' was not found.");
                throw new NotFoundException($"Group '{groupName}' for system '{systemId}' was not found.");
            }

            return group.Metrics;
        }

        /// <summary>
        /// Validates the constraints, replaces their interval with the validated one and resolves
        /// the system. It then either routes TopN/BottomN requests to the ranked path or fetches
        /// plain metric data and explains an empty or failed result.
        /// </summary>
        public async Task<IMetricData> GetMetricDataAsync(GetMetricDataConstraints constraints)
        {
            _logger.LogTrace($"Getting data for metric '{constraints?.MetricName}', group '{constraints?.GroupName}', and system '{constraints?.SystemId}' of type '{constraints?.MetricType}'.");

            if (constraints == null)
            {
                throw new ArgumentNullException(nameof(constraints));
            }

            if (string.IsNullOrEmpty(constraints.SystemId))
            {
                throw new ArgumentNullException("constraints.SystemId");
            }

            if (string.IsNullOrEmpty(constraints.GroupName))
            {
                throw new ArgumentNullException("constraints.GroupName");
            }

            if (string.IsNullOrEmpty(constraints.MetricName))
            {
                throw new ArgumentNullException("constraints.MetricName");
            }

            // TopN and BottomN are mutually exclusive. Because they are nullable, the range checks
            // below only fire when a value is set: TopN = 0 throws ArgumentOutOfRangeException,
            // while TopN = null with BottomN = null passes on to a plain data request.
            if (constraints.TopN != null && constraints.BottomN != null)
            {
                throw new ArgumentException("constraints.TopN and constraints.BottomN cannot be used together.");
            }
            else if (constraints.TopN <= 0)
            {
                throw new ArgumentOutOfRangeException("constraints.TopN", "Value must be greater than 0.");
            }
            else if (constraints.BottomN <= 0)
            {
                throw new ArgumentOutOfRangeException("constraints.BottomN", "Value must be greater than 0.");
            }

            // Overwrites the caller's Interval with the validated one, so the constraints object
            // is changed by this call; interval validation happens before the system is looked up.
            constraints.Interval = _intervalValidator.GetAndValidateInterval(constraints);

            var system = await _systemService.FindByIdAsync(constraints.SystemId);
            if (system == null)
            {
                throw new NotFoundException($"System '{constraints.SystemId}' was not found.");
            }

            // Ranked requests take a separate path that first checks that the metric is a Resource
            // metric.
            if (constraints.TopN != null || constraints.BottomN != null)
            {
                return await GetTopBottomMetricDataAsync(system, constraints);
            }

            // Get metric types from analytics
            var result = await _analyticService.GetMetricDataAsync(system.Name, constraints.GroupName, constraints.MetricName, constraints.TopN, constraints.BottomN, constraints.Interval, constraints.IntervalSize);
            // A failure or an empty value list triggers a second look at the group list to decide
            // which error to raise; Values is only read when the call succeeded, because of
            // short-circuiting.
            if (!result.Succeeded || result.Value.Values.Any() == false)
            {
                // Detect if this is really a missing metric
                var groups = await GetAllMetricGroupsBySystemAsync(system);
                // Group names are matched by ordinal, case-sensitive comparison through
                // FindGroupByName.
                var group = FindGroupByName(groups, constraints.GroupName);
                if (group == null)
                {
                    _logger.LogDebug($"Group '{constraints.GroupName}' for system '{constraints.SystemId}' was not found.");
                    throw new NotFoundException($"Group '{constraints.GroupName}' for system '{constraints.SystemId}' was not found.");                    
                }

                // Metric names are matched case-sensitively too, so 'cpu' does not find a metric
                // named 'CPU'.
                var metric = group.Metrics.FirstOrDefault(x => string.Equals(x.Name, constraints.MetricName, StringComparison.Ordinal));
                if (metric == null)
                {
                    _logger.LogDebug($"Metric '{constraints.MetricName}' for group '{constraints.GroupName}' and system '{constraints.SystemId}' was not found.");
                    throw new NotFoundException($"Metric '{constraints.MetricName}' for group '{constraints.GroupName}' and system '{constraints.SystemId}' was not found.");
                }

                // Reached only when the group and metric exist: a failed call now rethrows the
                // analytics error, while a successful call with no values falls through and
                // returns the empty data.
                if (!result.Succeeded)
                {
                    throw result.Exception();
                }
            }

            _logger.LogTrace($"Data found for metric '{constraints.MetricName}', group '{constraints.GroupName}', and system '{constraints.SystemId}' of type '{constraints.MetricType}'.");

            return result.Value;
        }

        /// <summary>
        /// Checks that the group and metric exist before any data call, then rejects non-Resource
        /// metrics. Unlike the plain path, a successful but empty result is returned without
        /// further checks.
        /// </summary>
        private async Task<IMetricData> GetTopBottomMetricDataAsync(S system, GetMetricDataConstraints constraints)
        {
            // Detect if this is really a missing metric
            var groups = await GetAllMetricGroupsBySystemAsync(system);
            var group = FindGroupByName(groups, constraints.GroupName);
            if (group == null)
            {
                _logger.LogDebug($"Group '{constraints.GroupName}' for system '{constraints.SystemId}' was not found.");
                throw new NotFoundException($"Group '{constraints.GroupName}' for system '{constraints.SystemId}' was not found.");
            }

            var metric = group.Metrics.FirstOrDefault(x => string.Equals(x.Name, constraints.MetricName, StringComparison.Ordinal));
            if (metric == null)
            {
                _logger.LogDebug($"Metric '{constraints.MetricName}' for group '{constraints.GroupName}' and system '{constraints.SystemId}' was not found.");
                throw new NotFoundException($"Metric '{constraints.MetricName}' for group '{constraints.GroupName}' and system '{constraints.SystemId}' was not found.");
            }

            if (metric.Type != MetricType.Resource)
            {
                _logger.LogDebug($"Metric '{constraints.MetricName}' for group '{constraints.GroupName}' and system '{constraints.SystemId}' is not a Resource metric.");
                // The message names TopN when it is set, otherwise BottomN; the caller guarantees
                // that exactly one of them is set.
                throw new NotSupportedException($"{(constraints.TopN != null ? nameof(constraints.TopN) : nameof(constraints.BottomN))} is not supported for metric '{constraints.MetricName}' and '{constraints.GroupName}'.");
            }

            var result = await _analyticService.GetMetricDataAsync(system.Name, constraints.GroupName, constraints.MetricName, constraints.TopN, constraints.BottomN, constraints.Interval, constraints.IntervalSize);
            if (!result.Succeeded)
            {
                throw result.Exception();
            }

            _logger.LogTrace($"Data found for metric '{constraints.MetricName}', group '{constraints.GroupName}', and system '{constraints.SystemId}' of type '{constraints.MetricType}'.");

            return result.Value;
        }

        /// <summary>
        /// Goes through GetAllMetricGroupsAsync, so an unknown system throws NotFoundException, but
        /// a missing group returns null and leaves the choice of error to the caller.
        /// </summary>
        public async Task<MetricGroupDetail> FindGroupByNameAsync(string systemId, string groupName)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (string.IsNullOrEmpty(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }

            var groups = await GetAllMetricGroupsAsync(systemId);

            return FindGroupByName(groups, groupName);
        }

        /// <summary>
        /// A failed analytics call is logged and rethrown; a successful call with a null value
        /// becomes an empty list, so callers can enumerate without a null check.
        /// </summary>
        public async Task<IList<MetricGroupAvailability>> GetAvailabilityForSystemAsync(string systemId)
        {
            _logger.LogTrace($"Getting data availability for system '{systemId}'.");

            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            var system = await _systemService.FindByIdAsync(systemId);
            if (system == null)
            {
                _logger.LogDebug($"System '{systemId}' was not found.");
                throw new NotFoundException($"System '{systemId}' was not found.");
            }

            var result = await _analyticService.GetDataAvailabilityAsync(system.Name);
            if (!result.Succeeded)
            {
                var e = result.Exception();
                _logger.LogDebug($"Failed to get data availability for system '{system.Id}' from Automated Analytics.", e);
                throw e;
            }

            return result.Value ?? new List<MetricGroupAvailability>();
        }

        /// <summary>
        /// Loads the availability of the whole system and picks the first entry whose Group equals
        /// groupName by ordinal comparison; no match throws NotFoundException.
        /// </summary>
        public async Task<MetricGroupAvailability> GetAvailabilityForMetricGroupAsync(string systemId, string groupName)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            if (string.IsNullOrEmpty(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }

            var availability = (await GetAvailabilityForSystemAsync(systemId))
                .FirstOrDefault(x => string.Equals(groupName, x.Group, StringComparison.Ordinal));
            if (availability == null)
            {
                _logger.LogDebug($"Metric group '{groupName}' for system '{systemId}' was not found.");
                throw new NotFoundException($"Metric group '{groupName}' for system '{systemId}' was not found.");
            }

            return availability;
        }

        /// <summary>
        /// Returns the analytics calendar unchanged; an unknown system throws NotFoundException and
        /// a failed analytics call rethrows its exception.
        /// </summary>
        public async Task<Models.HighResolutionCalendar> GetHighResolutionCalendarForSystemAsync(string systemId)
        {
            if (string.IsNullOrEmpty(systemId))
            {
                throw new ArgumentNullException(nameof(systemId));
            }

            _logger.LogTrace($"Getting high resolution calendar for system '{systemId}'.");

            var system = await _systemService.FindByIdAsync(systemId);
            if (system == null)
            {
                _logger.LogDebug($"System '{systemId}' was not found.");
                throw new NotFoundException($"System '{systemId}' was not found.");
            }

            var result = await _analyticService.GetHighResolutionCalendarAsync(system.Name);
            if (!result.Succeeded)
            {
                throw result.Exception();
            }

            _logger.LogTrace($"High resolution calendar found for system '{systemId}'.");

            return result.Value;
        }

        #endregion

        #region Private

        /// <summary>
        /// Returns the first group whose name equals groupName by ordinal comparison, or null when
        /// none does.
        /// </summary>
        private MetricGroupDetail FindGroupByName(IList<MetricGroupDetail> groups, string groupName)
        {
            return groups.FirstOrDefault(x => string.Equals(x.Name, groupName, StringComparison.Ordinal));
        }

        #endregion
    }
}
