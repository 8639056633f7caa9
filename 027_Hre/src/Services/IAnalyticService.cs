/*
 * Analytic queries and pricing maintenance, each returning its payload wrapped in a Result, so
 * failures reach the caller as values. Paged queries take a plain page number and page size, and
 * the efficiency and health lists also take a text filter and a mode or health-type display
 * filter. Pricing calls cover both instance pricing and default pricing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Core;
using Core.Paging;
using Hre.Models;
using Hre.Models.Reclamation;
using Hre.Services.Responses;

namespace Hre.Services
{
    public interface IAnalyticService
    {
        /// <summary>
        /// Sends a raw request string and returns the raw response string, with no typed model in
        /// between.
        /// </summary>
        Task<Result<string>> PassthroughAsync(string request);

        Task<Result<IList<Threshold>>> GetThresholdsAsync();

        /// <summary>
        /// Looks up KPI logs for one group at a time given as a long.
        /// </summary>
        Task<Result<IList<KpiGroupLog>>> GetLogsForGroupAsync(string group, long time);

        Task<Result<IPagedList<GroupEfficiency>>> GetGroupsEfficiencyAsync(EfficiencyMode? displayFilter, string filter, int pageNumber, int pageSize);

        Task<Result<IPagedList<SystemEfficiency>>> GetSystemsEfficiencyAsync(string group, EfficiencyMode? displayFilter, string filter, int pageNumber, int pageSize);

        /// <summary>
        /// A health-type filter is a collection, so several health states can be requested at once.
        /// </summary>
        Task<Result<IPagedList<GroupHealth>>> GetGroupsHealthAsync(ICollection<HealthType> displayFilter, string filter, int pageNumber, int pageSize);

        /// <summary>
        /// The per-system health query returns a KpiPagedSystemResult rather than the plain
        /// IPagedList used by the other paged queries.
        /// </summary>
        Task<Result<KpiPagedSystemResult<KpiSystemHealth>>> GetSystemsHealthAsync(string group, ICollection<HealthType> displayFilter, string filter, int pageNumber, int pageSize);

        Task<Result<IList<InstancePricing>>> GetInstancePricingAsync();

        /// <summary>
        /// Each instance-pricing change returns the full instance-pricing list, so a caller can
        /// refresh its view from the response without making another call.
        /// </summary>
        Task<Result<IList<InstancePricing>>> UpdateInstancePricingAsync(InstancePricing model);

        Task<Result<IList<InstancePricing>>> AddInstancePricingAsync(InstancePricing model);

        Task<Result<IList<InstancePricing>>> DeleteInstancePricingAsync(InstancePricing model);

        Task<Result<IList<DefaultPricing>>> GetDefaultPricingAsync();

        Task<Result<IList<DefaultPricing>>> UpdateDefaultPricingAsync(DefaultPricing model);

        Task<Result<IPagedList<GroupChargeBack>>> GetChargeBackByGroupAsync(int pageNumber, int pageSize);

        Task<Result<IPagedList<SystemChargeBack>>> GetChargeBackBySystemAsync(string group, int pageNumber, int pageSize);

        /// <summary>
        /// The summary is unpaged and limited to the topN groups.
        /// </summary>
        Task<Result<IList<GroupChargeBack>>> GetChargeBackSummaryAsync(int topN);

        Task<Result<IPagedList<ReclamationByGroup>>> GetReclamationByGroupAsync(int pageNumber, int pageSize);

        Task<Result<IPagedList<ReclamationBySystem>>> GetReclamationBySystemAsync(string group, int pageNumber, int pageSize);

        Task<Result<IList<ReclamationByTopn>>> GetReclamationByTopnAsync(int topN);

        /// <summary>
        /// Returns one totals object rather than a list.
        /// </summary>
        Task<Result<ReclamationByTotal>> GetReclamationByTotaAsync();
    }
}
