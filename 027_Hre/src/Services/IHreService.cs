/*
 * Efficiency, health, charge-back and reclamation queries, at group level and per system within a
 * group. Paged methods take an optional PagingConstraints, and the efficiency and health lists
 * also take optional name and mode or health-type filters. Every optional parameter defaults to
 * null. Results come back unwrapped, with no Result around them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.Paging;
using Hre.Models;
using Hre.Models.Reclamation;

namespace Hre.Services
{
    public interface IHreService
    {
        /// <summary>
        /// Any of the three parameters can be left out, since each defaults to null.
        /// </summary>
        Task<IPagedList<GroupEfficiency>> GetGroupEfficiencyAsync(PagingConstraints paging = null, string groupFilter = null, EfficiencyMode? modeFilter = null);

        /// <summary>
        /// Fetches the efficiency of one group by its name instead of returning a paged list.
        /// </summary>
        Task<GroupEfficiency> GetEfficiencyForGroupAsync(string groupName);

        Task<IPagedList<SystemEfficiency>> GetSystemEfficiencyForGroupAsync(string group, PagingConstraints paging = null, string systemFilter = null, EfficiencyMode? modeFilter = null);

        Task<IPagedList<GroupHealth>> GetGroupHealthAsync(PagingConstraints paging = null, string groupFilter = null, ICollection<HealthType> typeFilter = null);

        Task<GroupHealth> GetHealthForGroupAsync(string groupName);

        /// <summary>
        /// Lists system health across all groups; GetSystemHealthForGroupAsync narrows the same
        /// query to one group.
        /// </summary>
        Task<IPagedList<SystemHealth>> GetSystemHealthAsync(PagingConstraints paging = null, string systemFilter = null, ICollection<HealthType> typeFilter = null);

        Task<IPagedList<SystemHealth>> GetSystemHealthForGroupAsync(string group, PagingConstraints paging = null, string systemFilter = null, ICollection<HealthType> typeFilter = null);

        Task<IPagedList<GroupChargeBack>> GetChargeBackByGroupAsync(PagingConstraints paging = null);

        Task<IPagedList<SystemChargeBack>> GetChargeBackBySystemAsync(string group, PagingConstraints paging = null);

        /// <summary>
        /// Returns an unpaged list limited to topN groups.
        /// </summary>
        Task<IList<GroupChargeBack>> GetChargeBackSummaryAsync(int topN);

        Task<IPagedList<ReclamationByGroup>> GetReclamationByGroupAsync(PagingConstraints paging = null);

        Task<IPagedList<ReclamationBySystem>> GetReclamationBySystemAsync(string group, PagingConstraints paging = null);

        /// <summary>
        /// Returns the topN reclamation entries, each a group with its unused count.
        /// </summary>
        Task<IList<ReclamationByTopn>> GetReclamationByTopnAsync(int topN);

        /// <summary>
        /// Returns a single reclamation totals object.
        /// </summary>
        Task<ReclamationByTotal> GetReclamationByTotaAsync();
    }
}
