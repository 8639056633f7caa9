/*
 * Lists the resources behind a metric and fetches data for one resource. It resolves the system id
 * through the system service and queries the analytics service by the system's name. Both public
 * methods validate their constraints and the interval before querying analytics. When analytics
 * fails or returns nothing, the code asks the metric service for the group's metrics, and for
 * resource data also reloads the resource list. This lets it raise NotFoundException or
 * NotSupportedException for the real cause before rethrowing the analytics error. Metric and
 * resource names are matched case-insensitively here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Exceptions;
using Core.Extensions;
using Microsoft.Extensions.Logging;
using Shared.Models;
using Shared.Models.Metrics;
using Shared.Services;
using Shared.Services.Constraints;
using Shared.Services.Validation;

namespace Metrics.Services
{
    public class ResourceService : IResourceService
    {
        #region Declarations

        private readonly ISystemService _systemService;
        private readonly IMetricService _metricService;
        private readonly IAnalyticService _analyticService;
        private readonly IIntervalValidator _intervalValidator;
        private readonly ILogger<IResourceService> _logger;

        #endregion

        #region Constructors

        /// <summary>
        /// Each dependency is required; a null one throws ArgumentNullException.
        /// </summary>
        public ResourceService(
            ISystemService systemService,
            IMetricService metricService,
            IAnalyticService analyticService,
            IIntervalValidator intervalValidator,
            ILogger<IResourceService> logger)
        {
            _systemService = systemService ?? throw new ArgumentNullException(nameof(systemService));
            _metricService = metricService ?? throw new ArgumentNullException(nameof(metricService));
            _analyticService = analyticService ?? throw new ArgumentNullException(nameof(analyticService));
            _intervalValidator = intervalValidator ?? throw new ArgumentNullException(nameof(intervalValidator));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #endregion

        #region IResourceService

        /// <summary>
        /// Here the system is looked up before the interval is validated, the opposite order to
        /// GetResourceDataAsync; the validated interval is kept local and the constraints are not
        /// changed.
        /// </summary>
        public async Task<IList<Shared.Models.Resource>> GetAllResourcesAsync(GetResourcesConstraints constraints)
        {
            _logger.LogTrace($"Getting all resources for system '{constraints?.SystemId}', group '{constraints?.GroupName}' and metric '{constraints?.MetricName}'.");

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

            var system = await _systemService.FindByIdAsync(constraints.SystemId);
            if (system == null)
            {
                _logger.LogDebug($"System '{constraints.SystemId}' was not found.");
                throw new NotFoundException($"System '{constraints.SystemId}' was not found.");
            }

            var interval = _intervalValidator.GetAndValidateInterval(constraints);

            return await GetAllResourcesAsync(system, constraints.GroupName, constraints.MetricName, interval);
        }

        /// <summary>
        /// Shared by both public methods; it takes a resolved system and interval, so neither is
        /// checked again.
        /// </summary>
        private async Task<IList<Shared.Models.Resource>> GetAllResourcesAsync(ISystem system, string groupName, string metricName, IInterval interval)
        {
            var result = await _analyticService.GetResourcesForSystemGroupAndMetricAsync(system.Name, groupName, metricName, interval);
            // On failure or an empty list, the metric service is asked for the group's metrics by
            // system Id; that call looks the system up again and throws NotFoundException if the
            // group is missing. A successful but empty result for an existing Resource metric is
            // returned as an empty list.
            if (!result.Succeeded || result.Value.Any() == false)
            {
                // Detect if this is because the metric is not a resource metric
                _logger.LogDebug($"Failed to get resources for system '{system.Id}', group '{groupName}', and metric '{metricName}' from Automated Analytics.");
                var metrics = await _metricService.GetAllForMetricGroupAsync(system.Id, groupName);
                // Matched with OrdinalIgnoreCase, so 'cpu' finds a metric named 'CPU', unlike the
                // ordinal matching inside MetricService.
                var metric = metrics.FirstOrDefault(x => string.Equals(x.Name, metricName, StringComparison.OrdinalIgnoreCase));
                if (metric == null)
                {
                    _logger.LogDebug($"Metric '{metricName}' for group '{groupName}' and system '{system.Id}' was not found.");
                    throw new NotFoundException($"Metric '{metricName}' for group '{groupName}' and system '{system.Id}' was not found.");
                }

                // An existing metric of another type explains the empty or failed result, so
                // NotSupportedException is raised instead of the analytics error.
                if (metric.Type != MetricType.Resource)
                {
                    _logger.LogDebug($"Metric '{metricName}' for group '{groupName}' and system '{system.Id}' is not a resource metric.");
                    throw new NotSupportedException($"Metric '{metricName}' for group '{groupName}' and system '{system.Id}' is not a resource metric.");
                }

                if (!result.Succeeded)
                {                    
                    throw result.Exception();
                }
            }

            return result.Value;
        }
        /// <summary>
        /// Validates five required fields, then the interval, then the system, and fetches data for
        /// one named resource at the requested IntervalSize.
        /// </summary>
        public async Task<IMetricData> GetResourceDataAsync(GetResourceDataConstraints constraints)
        {
            _logger.LogTrace($"Getting data for resource '{constraints?.ResourceName}, metric '{constraints?.MetricName}', group '{constraints?.GroupName}', and system '{constraints?.SystemId}'.");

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

            if (string.IsNullOrEmpty(constraints.ResourceName))
            {
                throw new ArgumentNullException("constraints.ResourceName");
            }

            var interval = _intervalValidator.GetAndValidateInterval(constraints);

            var system = await _systemService.FindByIdAsync(constraints.SystemId);
            if (system == null)
            {
                throw new NotFoundException($"System '{constraints.SystemId}' was not found.");
            }

            var result = await _analyticService.GetResourceMetricDataAsync(system.Name, constraints.GroupName, constraints.MetricName, constraints.ResourceName, interval, constraints.IntervalSize);
            // When analytics fails or returns no values, the resource list is reloaded. That call
            // can itself throw NotFoundException or NotSupportedException for the group or metric,
            // or rethrow its own analytics failure, before the resource name is checked.
            if (!result.Succeeded || result.Value.Values.Any() == false)
            {
                // Detect if resource is really missing
                var resources = await GetAllResourcesAsync(system, constraints.GroupName, constraints.MetricName, interval);                
                // Resource names match case-insensitively; a request for 'disk1' finds a resource
                // listed as 'Disk1'.
                var resource = resources.FirstOrDefault(x => string.Equals(x.Name, constraints.ResourceName, StringComparison.OrdinalIgnoreCase));
                if (resource == null)
                {
                    _logger.LogDebug($"Resource '{constraints.ResourceName}' for metric '{constraints.MetricName}', group '{constraints.GroupName}', and system '{constraints.SystemId}' was not found.");
                    throw new NotFoundException($"Resource '{constraints.ResourceName}' for metric '{constraints.MetricName}', group '{constraints.GroupName}', and system '{constraints.SystemId}' was not found.");
                }

                // Only a failed call rethrows here; a successful call with no values for an
                // existing resource returns the empty data.
                if (!result.Succeeded)
                {
                    throw result.Exception();
                }
            }

            _logger.LogTrace($"Data found for resource '{constraints.ResourceName}', metric '{constraints.MetricName}', group '{constraints.GroupName}', and system '{constraints.SystemId}'.");

            return result.Value;
        }

        #endregion
    }
}
