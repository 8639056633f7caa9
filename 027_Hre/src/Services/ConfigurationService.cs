/*
 * Turns result objects from the analytic service into plain return values or thrown exceptions,
 * for KPI thresholds, KPI logs, instance pricing and default pricing. Each method logs a trace,
 * awaits one analytic-service call, and returns the result's Value when Succeeded is true.
 * Otherwise it logs an error and throws what the result's Exception() call returns. Only the KPI
 * log method also reads the system store, to attach system records to the logs. The only shared
 * state is the three dependencies set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Extensions;
using Extensions;
using Hre.Models;
using Microsoft.Extensions.Logging;
using Shared.Stores;

namespace Hre.Services
{
    public class ConfigurationService : IConfigurationService
    {
        private readonly ISystemStore _systemStore;
        private readonly IAnalyticService _analyticService;
        private readonly ILogger<ConfigurationService> _logger;

        /// <summary>
        /// A null dependency fails here with ArgumentNullException, so the methods below can use
        /// the fields without checking them.
        /// </summary>
        public ConfigurationService(ISystemStore systemStore, IAnalyticService analyticService, ILogger<ConfigurationService> logger)
        {
            _systemStore = systemStore ?? throw new ArgumentNullException(nameof(systemStore));
            _analyticService = analyticService ?? throw new ArgumentNullException(nameof(analyticService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async Task<IList<Threshold>> GetKpiThresholdsAsync()
        {
            _logger.LogTrace("Getting KPI thresholds.");

            // The thresholds list is passed back to the caller without being reshaped.
            var r = await _analyticService.GetThresholdsAsync();

            if (r.Succeeded)
            {
                _logger.LogTrace("Thresholds returned from Automated Analytics.");
                return r.Value;
            }

            _logger.LogError("Failed to get KPI thresholds from Automated Analytics.");
            // Callers never receive a failed result object; on failure this throws the exception
            // the result builds.
            throw r.Exception();
        }

        public async Task<IList<KpiLog>> GetKpiLogsForGroupAsync(string group, long time)
        {
            // The trace is written before the check below, so a null or empty group is still
            // logged.
            _logger.LogTrace($"Getting KPI logs for group '{group}' and time '{time}'.");

            // An empty string also raises ArgumentNullException here, not ArgumentException.
            if (string.IsNullOrEmpty(group))
                throw new ArgumentNullException(nameof(group));

            var result = await _analyticService.GetLogsForGroupAsync(group, time);

            if (result.Succeeded)
            {
                _logger.LogTrace("Kpi group logs returned from Automated Analytics.");
                // Every log's System name goes to the store, so a name is sent once for each log
                // that carries it, repeats included.
                var by = await _systemStore.FindByNamesAsync(result.Value.Select(x => x.System));
                // Keys the store's systems by Name for lookup while mapping. ToDictionary throws
                // if two returned systems share a Name.
                IDictionary<string, Shared.Models.System> systems = by.ToDictionary(x => x.Name);

                // Builds one KpiLog per source log, in the same order, copying the fields and
                // swapping the system name for a system object. Suppose logs name "A" and "B" and
                // the store returns only "A". The "A" log gets the stored record, and the "B" log
                // gets a new System whose only value is Name "B". The fallback System is built for
                // every log, whether or not it is used.
                return result.Value.Select(x => new KpiLog
                {
                    ComponentType = x.ComponentType,
                    Group = x.Group,
                    LogLevel = x.LogLevel,
                    Message = x.Message,
                    RunType = x.RunType,
                    System = systems.GetValueOrDefault(x.System, new Shared.Models.System { Name = x.System }),
                    Time = x.Time,
                    TimeStorage = x.TimeStorage
                }).ToList();
            }

            _logger.LogError($"Failed to get KPI logs for group '{group}' and time '{time}' from Automated Analytics.");
            throw result.Exception();
        }

        public async Task<IList<InstancePricing>> GetInstancePricingAsync()
        {
            _logger.LogTrace($"Getting Instance Pricing.");

            var result = await _analyticService.GetInstancePricingAsync();

            if (result.Succeeded)
            {
                _logger.LogTrace($"Instance Pricing returned from Automated Analytics.");
                return result.Value;
            }

            _logger.LogError($"Failed to get Instance Pricing from Automated Analytics.");
            throw result.Exception();
        }

        /// <summary>
        /// The model is forwarded as given, with no null check here. The caller gets back whatever
        /// list the service returns for the update.
        /// </summary>
        public async Task<IList<InstancePricing>> UpdateInstancePricingAsync(InstancePricing model)
        {
            _logger.LogTrace($"Updating Instance Pricing.");

            var result = await _analyticService.UpdateInstancePricingAsync(model);

            if (result.Succeeded)
            {
                _logger.LogTrace($"Instance Pricing returned from Automated Analytics.");
                return result.Value;
            }

            _logger.LogError($"Failed to update Instance Pricing from Automated Analytics.");
            throw result.Exception();
        }

        /// <summary>
        /// The add works the same way: the model is forwarded unchanged and the list from the
        /// service is returned.
        /// </summary>
        public async Task<IList<InstancePricing>> AddInstancePricingAsync(InstancePricing model)
        {
            _logger.LogTrace($"Adding Instance Pricing.");

            var result = await _analyticService.AddInstancePricingAsync(model);

            if (result.Succeeded)
            {
                _logger.LogTrace($"Instance Pricing returned from Automated Analytics.");
                return result.Value;
            }

            _logger.LogError($"Failed to add Instance Pricing from Automated Analytics.");
            throw result.Exception();
        }

        /// <summary>
        /// The delete also returns the service's list, not just the item that was deleted.
        /// </summary>
        public async Task<IList<InstancePricing>> DeleteInstancePricingAsync(InstancePricing model)
        {
            _logger.LogTrace($"Deleting Instance Pricing.");

            var result = await _analyticService.DeleteInstancePricingAsync(model);

            if (result.Succeeded)
            {
                _logger.LogTrace($"Instance Pricing returned from Automated Analytics.");
                return result.Value;
            }

            _logger.LogError($"Failed to delete Instance Pricing from Automated Analytics.");
            throw result.Exception();
        }

        public async Task<IList<DefaultPricing>> GetDefaultPricingAsync()
        {
            _logger.LogTrace($"Getting Default Pricing.");

            var result = await _analyticService.GetDefaultPricingAsync();

            if (result.Succeeded)
            {
                _logger.LogTrace($"Default Pricing returned from Automated Analytics.");
                return result.Value;
            }

            _logger.LogError($"Failed to get Default Pricing from Automated Analytics.");
            throw result.Exception();
        }

        /// <summary>
        /// The default-pricing update follows the same pattern: the model is forwarded and the
        /// returned list is passed on. On failure this method throws like the others.
        /// </summary>
        public async Task<IList<DefaultPricing>> UpdateDefaultPricingAsync(DefaultPricing model)
        {
            _logger.LogTrace($"Update Default Pricing.");

            var result = await _analyticService.UpdateDefaultPricingAsync(model);

            if (result.Succeeded)
            {
                _logger.LogTrace($"Update Default Pricing returned from Automated Analytics.");
                return result.Value;
            }

            _logger.LogError($"Failed to Update Default Pricing from Automated Analytics.");
            throw result.Exception();
        }
    }
}
