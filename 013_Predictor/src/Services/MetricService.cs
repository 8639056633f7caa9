/*
 * Answers metric and metric-group queries for a system, mostly by passing calls through to the
 * group and metric stores. The main path is GetMetricDataAsync. It checks the constraints and gets
 * an interval from the validator. It then resolves the system by identifier, and for aggregate
 * metrics it swaps in the interval from the adjustment service. Finally it asks the analytic
 * service for data by the system's name. Failures from the analytic service become exceptions, and
 * a not-found result triggers a group lookup to report whether the group or the metric was
 * missing.
 */
namespace Predictor.Services
{
    using Core.Exceptions;
    using Core.Extensions;
    using Core;
    using Microsoft.Extensions.Logging;
    using Models;
    using Shared.Models.Metrics;
    using Shared.Services.Constraints;
    using Shared.Services.Validation;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Stores;

    /// <summary>
    /// Provides services for querying metric information.
    /// </summary>
    public class MetricService : IMetricService
    {
        /// <summary>
        /// The metric group data store.
        /// </summary>
        private readonly IGroupStore _groupStore;

        /// <summary>
        /// The metric data store.
        /// </summary>
        private readonly IMetricStore _metricStore;

        /// <summary>
        /// Turns the system identifier in the constraints into a system, whose Name is what the
        /// analytic service receives.
        /// </summary>
        private readonly ISystemService _systemService;

        /// <summary>
        /// The analytic service.
        /// </summary>
        private readonly IAnalyticService _analyticService;

        /// <summary>
        /// Supplies the interval used for aggregate metrics in place of the validated one.
        /// </summary>
        private readonly IAdjustIntervalService _intervalService;

        /// <summary>
        /// Supplies the interval used for all non-aggregate metric queries.
        /// </summary>
        private readonly IIntervalValidator _intervalValidator;

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly ILogger<MetricService> _logger;

        /// <summary>
        /// Creates a new instance of the <see cref="MetricService"/> class.
        /// </summary>
        /// <param name="groupStore">The metric group store.</param>
        /// <param name="metricStore">The metric store.</param>
        /// <param name="systemService">The system service.</param>
        /// <param name="analyticService">The analytic service.</param>
        /// <param name="intervalService">The interval service.</param>
        /// <param name="intervalValidator">The interval validator.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <exception cref="ArgumentNullException">
        /// <para>Parameter 'groupStore' is <c>null</c>.</para>
        /// <para>- or - </para>
        /// <para>Parameter 'metricStore' is <c>null</c>.</para>
        /// <para>- or - </para>
        /// <para>Parameter 'systemService' is <c>null</c>.</para>
        /// <para>- or - </para>
        /// <para>Parameter 'analyticService' is <c>null</c>.</para>
        /// <para>- or - </para>
        /// <para>Parameter 'intervalService' is <c>null</c>.</para>
        /// <para>- or - </para>
        /// <para>Parameter 'intervalValidator' is <c>null</c>.</para>
        /// <para>- or - </para>
        /// <para>Parameter 'loggerFactory' is <c>null</c>.</para>
        /// </exception>
        public MetricService(IGroupStore groupStore,
            IMetricStore metricStore,
            ISystemService systemService,
            IAnalyticService analyticService,
            IAdjustIntervalService intervalService,
            IIntervalValidator intervalValidator,
            ILoggerFactory loggerFactory)
        {
            _groupStore = groupStore ?? throw new ArgumentNullException(nameof(groupStore));
            _metricStore = metricStore ?? throw new ArgumentNullException(nameof(metricStore));
            _systemService = systemService ?? throw new ArgumentNullException(nameof(systemService));
            _analyticService = analyticService ?? throw new ArgumentNullException(nameof(analyticService));
            _intervalService = intervalService ?? throw new ArgumentNullException(nameof(intervalService));
            _intervalValidator = intervalValidator ?? throw new ArgumentNullException(nameof(intervalValidator));
            // A null factory makes the null-conditional call yield null, so the coalesce throws
            // ArgumentNullException.
            _logger = loggerFactory?.CreateLogger<MetricService>() ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <inheritdoc />
        public Task<IList<Metric>> GetAllAsync()
        {
            _logger.LogTrace($"Getting all metrics.");

            return _metricStore.GetAllAsync();
        }

        /// <inheritdoc />
        public Task<IList<Metric>> GetAllForGroupAsync(string systemId, string groupName)
        {
            _logger.LogTrace($"Getting all metrics for group '{groupName}' and system '{systemId}'.");

            // Empty strings are rejected the same way as null, both with ArgumentNullException.
            if (string.IsNullOrEmpty(systemId)) throw new ArgumentNullException(nameof(systemId));
            if (string.IsNullOrEmpty(groupName)) throw new ArgumentNullException(nameof(groupName));

            return _metricStore.FindByGroupNameAsync(groupName);
        }

        /// <inheritdoc />
        public async Task<IMetricData> GetMetricDataAsync(GetMetricDataConstraints constraints)
        {
            // Logging runs before the null check, so it uses null-conditional access and cannot
            // throw on null constraints.
            _logger.LogTrace($"Getting data for metric '{constraints?.MetricName}', group '{constraints?.GroupName}', and system '{constraints?.SystemId}' of type '{constraints?.MetricType}'.");

            if (constraints is null) throw new ArgumentNullException(nameof(constraints));
            // The names are passed as strings because these are nested properties, which nameof
            // would not qualify.
            if (string.IsNullOrEmpty(constraints.SystemId)) throw new ArgumentNullException("constraints.SystemId");
            if (string.IsNullOrEmpty(constraints.GroupName)) throw new ArgumentNullException("constraints.GroupName");
            if (string.IsNullOrEmpty(constraints.MetricName)) throw new ArgumentNullException("constraints.MetricName");

            // This runs for every metric type, before the system lookup, even though aggregate
            // metrics replace the interval below.
            var actualInterval = _intervalValidator.GetAndValidateInterval(constraints);

            // Find the system for the specified identifier.

            var system = await _systemService.FindByIdAsync(constraints.SystemId);

            // An unknown system stops here, before the analytic service is called.
            if (system is null)
            {
                throw new NotFoundException($"System '{constraints.SystemId}' was not found.");
            }

            // Get the metric data.

            if (constraints.MetricType == MetricType.Aggregate)
            {
                _logger.LogTrace($"Applying adjustment to aggregate metric '{constraints.MetricName}'.");

                // The adjustment starts from the raw constraints.Interval, not from the value the
                // validator returned.
                actualInterval = _intervalService.Apply(constraints.Interval);
            }

            // The system's Name is passed here, not the SystemId from the constraints.
            var dataResult = await _analyticService.GetMetricDataAsync(system.Name, constraints.GroupName, constraints.MetricName, constraints.MetricType,
                actualInterval, constraints.IntervalSize);

            // Not-found is tested before the general failure branch, so it gets the more specific
            // messages below.
            if (dataResult.IsNotFoundFailure())
            {
                _logger.LogDebug($"AnalyticService returned not found for metric '{constraints.MetricName}', type '{constraints.MetricType}' in group '{constraints.GroupName}'.", dataResult.Errors);

                // The group lookup only decides which not-found message to raise. A missing group
                // gives the group message, and an existing group gives the metric message.
                var group = await _groupStore.FindByNameAsync(constraints.GroupName);

                if (group is null)
                {
                    var message = $"Group '{constraints.GroupName}' was not found.";

                    _logger.LogError(message);

                    // The first error of the result, or null if it has none, is passed along with
                    // the message.
                    throw new NotFoundException(message, dataResult.Errors.FirstOrDefault());
                }

                var message2 = $"Metric '{constraints.MetricName}' of type '{constraints.MetricType}' for group '{constraints.GroupName}' was not found.";

                _logger.LogError(message2);

                throw new NotFoundException(message2, dataResult.Errors.FirstOrDefault());
            }
            else if (!dataResult.Succeeded)
            {
                _logger.LogError($"AnalyticService returned failure for metric '{constraints.MetricName}', type '{constraints.MetricType}' in group '{constraints.GroupName}'.", dataResult.Errors);

                // Any other failure is rethrown as the exception the result itself builds.
                throw dataResult.Exception();
            }

            _logger.LogTrace($"Automated Analytics successfully returned metric '{constraints.MetricName}' of type '{constraints.MetricType}' for group '{constraints.GroupName}' and system '{constraints.SystemId}'.");

            // Reaching this line means the result succeeded, so Value is treated as non-null.
            return dataResult.Value!;
        }

        /// <inheritdoc />
        public Task<IList<Group>> GetAllGroupsAsync(string systemId)
        {
            _logger.LogTrace($"Getting all metric groups.");

            if (string.IsNullOrEmpty(systemId)) throw new ArgumentNullException(nameof(systemId));

            // Every group in the store is returned. Only groupName and the store decide the
            // result.
            return _groupStore.GetAllAsync();
        }

        /// <inheritdoc />
        public Task<Group?> FindGroupByNameAsync(string systemId, string groupName)
        {
            _logger.LogTrace($"Finding metric group '{groupName}'.");

            if (string.IsNullOrEmpty(systemId)) throw new ArgumentNullException(nameof(systemId));
            if (string.IsNullOrEmpty(groupName)) throw new ArgumentNullException(nameof(groupName));

            // The lookup is by group name alone and returns null when no group matches.
            return _groupStore.FindByNameAsync(groupName);
        }
    }
}
