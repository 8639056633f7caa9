/*
 * Serves KPI efficiency, health, chargeback and reclamation queries by forwarding them to the
 * analytic service and unwrapping its result objects. On success the result's value is returned;
 * on failure the error is logged and the result's exception is thrown. Paged queries default to
 * page 1 of size 10 when no paging is given. Single-group lookups fetch up to 100 name-filtered
 * groups and pick the exact match. System health rows are joined with systems loaded by name from
 * the system store, and each row becomes a SystemHealth whose Data type follows the row's health
 * type.
 */
namespace Hre.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Core;
    using Core.Exceptions;
    using Core.Extensions;
    using Core.Paging;
    using Extensions;
    using Hre.Models;
    using Hre.Services.Responses;
    using Microsoft.Extensions.Logging;
    using Shared.Stores;
    using Reclamation = Hre.Models.Reclamation;

    public class HreService : IHreService
    {
        /// <summary>
        /// Used only when mapping system health rows, to add stored system details to them.
        /// </summary>
        private readonly ISystemStore _systemStore;
        /// <summary>
        /// Every public query here goes through this service. Each call returns a result object
        /// that is checked for Succeeded.
        /// </summary>
        private readonly IAnalyticService _analyticService;
        private readonly ILogger<HreService> _logger;

        /// <summary>
        /// All three dependencies are required. A null one fails construction with an
        /// ArgumentNullException naming it.
        /// </summary>
        public HreService(ISystemStore systemStore, IAnalyticService analyticService, ILogger<HreService> logger)
        {
            _systemStore = systemStore ?? throw new ArgumentNullException(nameof(systemStore));
            _analyticService = analyticService ?? throw new ArgumentNullException(nameof(analyticService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Returns one page of group efficiency. The group and mode filters reach the analytic
        /// service unchanged, nulls included.
        /// </summary>
        public async Task<IPagedList<GroupEfficiency>> GetGroupEfficiencyAsync(PagingConstraints paging = null, string groupFilter = null, EfficiencyMode? modeFilter = null)
        {
            _logger.LogTrace("Getting KPI efficiency for groups.");
            // Null paging means page 1 with 10 items, and every paged method below uses the same
            // default.
            var pagination = paging ?? new PagingConstraints(1, 10);
            var result = await _analyticService.GetGroupsEfficiencyAsync(modeFilter, groupFilter, pagination.PageNumber, pagination.PageSize);
            if (result.Succeeded)
            {
                _logger.LogTrace("Group efficiency returned from Automated Analytics.");
                return result.Value;
            }
            else
            {
                _logger.LogError("Failed to get KPI group efficiency from Automated Analytics.");
                // A failed result is logged and then thrown as the exception it supplies, so
                // callers see an exception and never a failed result. Every query method here ends
                // the same way.
                throw result.Exception();
            }
        }

        /// <summary>
        /// Finds one group's efficiency by exact name, or returns null when no returned group
        /// matches.
        /// </summary>
        public async Task<GroupEfficiency> GetEfficiencyForGroupAsync(string groupName)
        {
            _logger.LogTrace($"Getting KPI efficiency for group '{groupName}'.");
            // An empty name is rejected the same way as a null one, with ArgumentNullException.
            if (string.IsNullOrEmpty(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }
            // Asks for the first 100 groups filtered by this name, with no mode filter. A match
            // outside those 100 results is never seen.
            var result = await _analyticService.GetGroupsEfficiencyAsync(null, groupName, 1, 100);
            if (result.Succeeded)
            {
                _logger.LogTrace("Group efficiency returned from Automated Analytics.");
                // Picks the entry whose Name equals groupName, compared case-sensitively under the
                // invariant culture, so "Web" does not match "web". Returns null if nothing
                // matches.
                return result.Value.FirstOrDefault(x => string.Equals(groupName, x.Name, StringComparison.InvariantCulture));
            }
            else
            {
                _logger.LogError("Failed to get KPI group efficiency from Automated Analytics.");
                throw result.Exception();
            }
        }

        /// <summary>
        /// Returns one page of system efficiency inside a required group, optionally filtered by
        /// system name and mode.
        /// </summary>
        public async Task<IPagedList<SystemEfficiency>> GetSystemEfficiencyForGroupAsync(string group, PagingConstraints paging = null, string systemFilter = null, EfficiencyMode? modeFilter = null)
        {
            _logger.LogTrace($"Getting KPI system efficiency for group '{group}'.");

            // A null or empty group throws ArgumentNullException before the service is called.
            if (string.IsNullOrEmpty(group))
            {
                throw new ArgumentNullException(nameof(group));
            }

            var pagination = paging ?? new PagingConstraints(1, 10);
            var result = await _analyticService.GetSystemsEfficiencyAsync(group, modeFilter, systemFilter, pagination.PageNumber, pagination.PageSize);
            if (result.Succeeded)
            {
                _logger.LogTrace("System efficiency by Group returned from Automated Analytics.");
                return result.Value;
            }
            else
            {
                _logger.LogError("Failed to get the KPI system efficiency by Group from Automated Analytics.");
                throw result.Exception();
            }
        }

        /// <summary>
        /// Returns one page of group health, optionally narrowed by group name and by health types.
        /// </summary>
        public async Task<IPagedList<GroupHealth>> GetGroupHealthAsync(PagingConstraints paging = null, string groupFilter = null, ICollection<HealthType> typeFilter = null)
        {
            _logger.LogTrace("Getting KPI health for groups.");
            var pagination = paging ?? new PagingConstraints(1, 10);
            // Duplicate types are dropped before the call, so AtRisk, AtRisk, Ok is sent as AtRisk
            // and Ok. A null filter stays null.
            var result = await _analyticService.GetGroupsHealthAsync(typeFilter?.Distinct().ToList(), groupFilter, pagination.PageNumber, pagination.PageSize);
            if (result.Succeeded)
            {
                _logger.LogTrace("Group health returned from Automated Analytics.");
                return result.Value;
            }
            else
            {
                _logger.LogError("Failed to get KPI group health from Automated Analytics.");
                throw result.Exception();
            }
        }

        /// <summary>
        /// Works like the efficiency lookup above but over group health: up to 100 name-filtered
        /// groups, an exact case-sensitive name match, and null when none matches.
        /// GetSystemHealthForGroupAsync also uses it as an existence check.
        /// </summary>
        public async Task<GroupHealth> GetHealthForGroupAsync(string groupName)
        {
            _logger.LogTrace($"Getting KPI health for group '{groupName}'.");
            if (string.IsNullOrEmpty(groupName))
            {
                throw new ArgumentNullException(nameof(groupName));
            }
            var result = await _analyticService.GetGroupsHealthAsync(null, groupName, 1, 100);
            if (result.Succeeded)
            {
                _logger.LogTrace("Group health returned from Automated Analytics.");
                return result.Value.FirstOrDefault(x => string.Equals(groupName, x.Name, StringComparison.InvariantCulture));
            }
            else
            {
                _logger.LogError("Failed to get KPI group health from Automated Analytics.");
                throw result.Exception();
            }
        }

        /// <summary>
        /// Returns one page of system health with null passed as the group, unlike the per-group
        /// variant below. The type filter is passed without removing duplicates.
        /// </summary>
        public async Task<IPagedList<SystemHealth>> GetSystemHealthAsync(PagingConstraints paging = null, string systemFilter = null, ICollection<HealthType> typeFilter = null)
        {
            _logger.LogTrace("Getting KPI system health.");
            var pagination = paging ?? new PagingConstraints(1, 10);
            var result = await _analyticService.GetSystemsHealthAsync(null, typeFilter, systemFilter, pagination.PageNumber, pagination.PageSize);
            // Mapping into SystemHealth and failure handling both happen in
            // ProcessSystemHealthResultsAsync.
            return await ProcessSystemHealthResultsAsync(result);
        }

        /// <summary>
        /// Per-group system health. When the page comes back empty, a missing group becomes
        /// NotFoundException instead of an empty list.
        /// </summary>
        public async Task<IPagedList<SystemHealth>> GetSystemHealthForGroupAsync(string group, PagingConstraints paging = null, string systemFilter = null, ICollection<HealthType> typeFilter = null)
        {
            _logger.LogTrace($"Getting KPI system health for group '{group}'.");
            if (string.IsNullOrEmpty(group))
            {
                throw new ArgumentNullException(nameof(group));
            }
            var pagination = paging ?? new PagingConstraints(1, 10);
            var result = await _analyticService.GetSystemsHealthAsync(group, typeFilter, systemFilter, pagination.PageNumber, pagination.PageSize);
            var results = await ProcessSystemHealthResultsAsync(result);
            if (results is null || !results.Any())
            {
                // Some of the KPI system health endpoints do not return errors when the group does not exist, so we need to use
                // the group health endpoints to double-check if the group exists.
                var resultGroup = await GetHealthForGroupAsync(group);
                // If the group exists but no systems matched, for example because the filters or
                // the page number exclude them all, the empty page is still returned. This check
                // costs a second analytic call, and a failure there throws as well.
                if (resultGroup is null)
                {
                    throw new NotFoundException($"Health group '{group}' was not found.");
                }
            }
            return results;
        }

        /// <summary>
        /// Turns a successful analytic page of health rows into SystemHealth models joined with
        /// stored systems. On failure it logs and throws.
        /// </summary>
        private async Task<IPagedList<SystemHealth>> ProcessSystemHealthResultsAsync(Result<KpiPagedSystemResult<KpiSystemHealth>> result)
        {
            if (result.Succeeded)
            {
                _logger.LogTrace("System health returned from Automated Analytics.");
                // Each distinct system name is looked up only once. For example, rows for A, A and
                // B ask the store for A and B.
                var foundSystems = await _systemStore.FindByNamesAsync(result.Value.Values.Select(x => x.System).Distinct());
                // Keyed by Name. ToDictionary throws ArgumentException if the store returns two
                // systems with the same name.
                var systems = foundSystems.ToDictionary(x => x.Name, x => x);
                // The total, page size and page number come from the analytic response, not from
                // the request.
                return new PagedList<SystemHealth>(result.Value.Values.Select(x =>
                {
                    // For names the store did not return, the fallback is a new system holding
                    // only the row's name. Id, Platform and Type then keep their default values in
                    // the model.
                    var system = Extensions.IDictionaryExtensions.GetValueOrDefault(systems, x.System, new Shared.Models.System { Name = x.System });
                    // Identity fields come from the stored system, but the group comes from the
                    // analytic row.
                    var model = new SystemHealth
                    {
                        Id = system.Id,
                        Name = system.Name,
                        Platform = system.Platform,
                        Type = system.Type,
                        Group = x.Group
                    };
                    // Data follows the row's health type. Any type not handled below leaves Data
                    // null.
                    switch (x.Type)
                    {
                        case HealthType.Unhealthy:
                            // Every item in Values must be a HealthValue, or Cast throws
                            // InvalidCastException once ToList runs. A null Values list also
                            // throws.
                            model.Data = new UnHealthyData
                            {
                                Component = x.Component,
                                Count = x.Count,
                                Values = x.Values.Cast<HealthValue>().ToList()
                            };
                            break;
                        case HealthType.AtRisk:
                            // Here every item must be a RiskValue. The daily peak time and growth
                            // rate are copied from the row alongside the count and component.
                            model.Data = new AtRiskData
                            {
                                Component = x.Component,
                                Count = x.Count,
                                Values = x.Values.Cast<RiskValue>().ToList(),
                                TimePeakDailyMax = x.TimePeakDailyMax,
                                GrowthRate = x.GrowthRate
                            };
                            break;
                        case HealthType.Ok:
                            // An OK row carries no detail beyond its type.
                            model.Data = new OkData();
                            break;
                    }
                    return model;
                }).ToList(), result.Value.Total, result.Value.PageSize, result.Value.PageNumber);
            }
            else
            {
                _logger.LogError("Failed to get KPI system health from Automated Analytics.");
                throw result.Exception();
            }
        }

        /// <summary>
        /// Returns one page of per-group chargeback.
        /// </summary>
        public async Task<IPagedList<GroupChargeBack>> GetChargeBackByGroupAsync(PagingConstraints paging = null)
        {
            _logger.LogTrace("Getting chargeback by group.");
            var pagination = paging ?? new PagingConstraints(1, 10);
            var result = await _analyticService.GetChargeBackByGroupAsync(pagination.PageNumber, pagination.PageSize);
            if (result.Succeeded)
            {
                _logger.LogTrace("Chargeback by group returned from Automated Analytics.");
                return result.Value;
            }
            else
            {
                _logger.LogError("Failed to get Chargeback by group from Automated Analytics.");
                throw result.Exception();
            }
        }

        /// <summary>
        /// Per-system chargeback for a required group. A null or empty group throws
        /// ArgumentNullException before anything is logged or requested.
        /// </summary>
        public async Task<IPagedList<SystemChargeBack>> GetChargeBackBySystemAsync(string group, PagingConstraints paging = null)
        {
            if (string.IsNullOrEmpty(group))
            {
                throw new ArgumentNullException(nameof(group));
            }

            _logger.LogTrace($"Getting chargeback by system for group {group}.");
            var pagination = paging ?? new PagingConstraints(1, 10);
            var result = await _analyticService.GetChargeBackBySystemAsync(group, pagination.PageNumber, pagination.PageSize);
            if (result.Succeeded)
            {
                _logger.LogTrace("Chargeback by system returned from Automated Analytics.");
                return result.Value;
            }
            else
            {
                _logger.LogError("Failed to get Chargeback by system from Automated Analytics.");
                throw result.Exception();
            }
        }

        /// <summary>
        /// Returns an unpaged chargeback summary. topN is passed on with no range check here, so
        /// zero or negative values are left to the analytic service.
        /// </summary>
        public async Task<IList<GroupChargeBack>> GetChargeBackSummaryAsync(int topN)
        {
            _logger.LogTrace("Getting chargeback summary.");
            var result = await _analyticService.GetChargeBackSummaryAsync(topN);
            if (result.Succeeded)
            {
                _logger.LogTrace("Chargeback summary returned from Automated Analytics.");
                return result.Value;
            }
            else
            {
                _logger.LogError("Failed to get Chargeback summary from Automated Analytics.");
                throw result.Exception();
            }
        }

        /// <summary>
        /// Returns one page of per-group reclamation counts.
        /// </summary>
        public async Task<IPagedList<Reclamation.ReclamationByGroup>> GetReclamationByGroupAsync(PagingConstraints paging = null)
        {
            _logger.LogTrace("Getting reclamation by group");
            var pagination = paging ?? new PagingConstraints(1, 10);
            var result = await _analyticService.GetReclamationByGroupAsync(pagination.PageNumber, pagination.PageSize);
            if (result.Succeeded)
            {
                _logger.LogTrace("Reclamation by group returned from Automated Analytics.");
                return result.Value;
            }
            else
            {
                _logger.LogError("Failed to get reclamation by group from Automated Analytics.");
                throw result.Exception();
            }
        }

        /// <summary>
        /// Per-system reclamation for a required group. A null or empty group throws
        /// ArgumentNullException before the service is called.
        /// </summary>
        public async Task<IPagedList<Reclamation.ReclamationBySystem>> GetReclamationBySystemAsync(string group, PagingConstraints paging = null)
        {
            if (string.IsNullOrEmpty(group))
            {
                throw new ArgumentNullException(nameof(group));
            }

            _logger.LogTrace("Getting reclamation by system");
            var pagination = paging ?? new PagingConstraints(1, 10);
            var result = await _analyticService.GetReclamationBySystemAsync(group, pagination.PageNumber, pagination.PageSize);
            if (result.Succeeded)
            {
                _logger.LogTrace("Reclamation by system returned from Automated Analytics.");
                return result.Value;
            }
            else
            {
                _logger.LogError("Failed to get reclamation by system from Automated Analytics.");
                throw result.Exception();
            }
        }

        /// <summary>
        /// Unpaged reclamation list whose topN is passed on unchecked, as in the chargeback
        /// summary.
        /// </summary>
        public async Task<IList<Reclamation.ReclamationByTopn>> GetReclamationByTopnAsync(int topN)
        {
            _logger.LogTrace("Getting reclamation by topN");
            var result = await _analyticService.GetReclamationByTopnAsync(topN);
            if (result.Succeeded)
            {
                _logger.LogTrace("Reclamation by topN returned from Automated Analytics.");
                return result.Value;
            }
            else
            {
                _logger.LogError("Failed to get reclamation by topN from Automated Analytics.");
                throw result.Exception();
            }
        }

        /// <summary>
        /// Returns the single reclamation total object, with no paging or arguments.
        /// </summary>
        public async Task<Reclamation.ReclamationByTotal> GetReclamationByTotaAsync()
        {
            _logger.LogTrace("Getting reclamation by total");
            var result = await _analyticService.GetReclamationByTotaAsync();
            if (result.Succeeded)
            {
                _logger.LogTrace("Reclamation by total returned from Automated Analytics.");
                return result.Value;
            }
            else
            {
                _logger.LogError("Failed to get reclamation by total from Automated Analytics.");
                throw result.Exception();
            }
        }
    }
}
