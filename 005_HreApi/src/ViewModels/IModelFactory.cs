/*
 * Defines the contract that turns Hre domain results into API output, and edit view models back
 * into domain objects. AddHreApi registers it as scoped. Paged lists map to IPagedResource and
 * plain sequences to ResourceCollection, while single items map to one view model. The compiler
 * picks the Create overload from the argument types, so callers must pass the element type and
 * parameter object that match the endpoint.
 */
using AutoMapper;
using Core.Paging;
using Hal;
using Hre.Api.Constants;
using Hre.Api.Controllers;
using Hre.Api.Controllers.Query;
using Hre.Models;
using Hre.Models.Reclamation;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;

namespace Hre.Api.ViewModels
{
    public interface IModelFactory
    {
        ResourceCollection<ThresholdViewModel> Create(IEnumerable<Threshold> thresholds);
        /// <summary>
        /// Takes a time value alongside the logs, unlike the threshold overload above.
        /// </summary>
        ResourceCollection<KpiLogViewModel> Create(IEnumerable<KpiLog> logs, long time);
        IPagedResource Create(IPagedList<GroupEfficiency> efficiency, GetEfficiencyGroupsParameters parameters);
        IPagedResource Create(IPagedList<SystemEfficiency> efficiency, string group, GetEfficiencySystemsParameters getEfficiencySystemsParameters);
        IPagedResource Create(IPagedList<GroupHealth> health, GetHealthGroupsParameters parameters);
        GroupHealthViewModel Create(GroupHealth health);
        /// <summary>
        /// Differs from the next overload only by the group string. That overload serves systems
        /// within one group, this one serves systems without a group.
        /// </summary>
        IPagedResource Create(IPagedList<SystemHealth> health, GetHealthSystemsParameters parameters);
        IPagedResource Create(IPagedList<SystemHealth> health, string group, GetHealthSystemsParameters parameters);

        ResourceCollection<InstancePricingViewModel> Create(IEnumerable<InstancePricing> instancePricing);
        ResourceCollection<DefaultPricingViewModel> Create(IEnumerable<DefaultPricing> defaultPricing);

        /// <summary>
        /// The reverse of Create, turning an edit view model into a domain object.
        /// </summary>
        DefaultPricing Parse(EditDefaultPricingViewModel viewModel);
        InstancePricing Parse(EditInstancePricingViewModel viewModel);

        IPagedResource Create(IPagedList<GroupChargeBack> groupChargeBacks);
        IPagedResource Create(IPagedList<SystemChargeBack> systemChargeBacks);

        /// <summary>
        /// Shares its element type with the paged group overload above; a plain sequence plus topN
        /// selects this one.
        /// </summary>
        ResourceCollection<GroupChargeBackViewModel> Create(IEnumerable<GroupChargeBack> groupChargeBacks, int topN);

        IPagedResource Create(IPagedList<ReclamationByGroup> groups);
        IPagedResource Create(IPagedList<ReclamationBySystem> systems);
        /// <summary>
        /// The return types live in the nested Reclamation namespace, so they are qualified here.
        /// </summary>
        ResourceCollection<Reclamation.ReclamationByTopnViewModel> Create(IEnumerable<ReclamationByTopn> groups, int topN);
        Reclamation.ReclamationByTotalViewModel Create(ReclamationByTotal model);
    }
}
