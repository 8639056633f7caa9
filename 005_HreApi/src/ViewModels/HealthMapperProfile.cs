/*
 * Configures AutoMapper maps from the health models to their view models. SystemHealth is a source
 * for four targets: a custom converter handles SystemHealthViewModel, and member maps handle the
 * at-risk, unhealthy and ok views. AtRiskData, UnHealthyData and OkData map onto those same three
 * view types. For each view type, the two maps ignore largely different members, so each source
 * supplies a different part of the view; IsDetail and Links are ignored by both.
 */
using Core.Serialization;
using Hal;
using Hre.Models;
using System.Linq;
using System.Net.Http;

namespace Hre.Api.ViewModels
{
    public class HealthMapperProfile : AutoMapper.Profile
    {
        public HealthMapperProfile()
        {
            // ConvertUsing hands the whole mapping to SystemHealthConverter, so no member-level
            // configuration applies to this pair.
            CreateMap<SystemHealth, SystemHealthViewModel>().ConvertUsing<SystemHealthConverter>();
            CreateMap<RiskValue, AtRiskValueViewModel>();
            // Group, Id and Name are skipped here, and the SystemHealth map below does not ignore
            // them.
            CreateMap<AtRiskData, SystemAtRiskViewModel>()
                            .ForMember(x => x.Group, opt => opt.Ignore())
                            .ForMember(x => x.IsDetail, opt => opt.Ignore())
                            .ForMember(x => x.Id, opt => opt.Ignore())
                            .ForMember(x => x.Name, opt => opt.Ignore())
                            .ForMember(x => x.Links, opt => opt.Ignore());
            // Skips the data members Component, Count, Values, TimePeakDailyMax and GrowthRate,
            // which the AtRiskData map above does not ignore.
            CreateMap<SystemHealth, SystemAtRiskViewModel>()
                            .ForMember(x => x.Component, opt => opt.Ignore())
                            .ForMember(x => x.Count, opt => opt.Ignore())
                            .ForMember(x => x.Values, opt => opt.Ignore())
                            .ForMember(x => x.IsDetail, opt => opt.Ignore())
                            .ForMember(x => x.Links, opt => opt.Ignore())
                            .ForMember(x => x.TimePeakDailyMax, opt => opt.Ignore())
                            .ForMember(x => x.GrowthRate, opt => opt.Ignore());
            CreateMap<HealthValue, UnHealthyValueViewModel>();
            // Follows the same split as the at-risk maps: this map skips identity members, and the
            // SystemHealth map below skips Component, Count and Values.
            CreateMap<UnHealthyData, SystemUnHealthyViewModel>()
                            .ForMember(x => x.Group, opt => opt.Ignore())
                            .ForMember(x => x.IsDetail, opt => opt.Ignore())
                            .ForMember(x => x.Id, opt => opt.Ignore())
                            .ForMember(x => x.Name, opt => opt.Ignore())
                            .ForMember(x => x.Links, opt => opt.Ignore());
            CreateMap<SystemHealth, SystemUnHealthyViewModel>()
                            .ForMember(x => x.Component, opt => opt.Ignore())
                            .ForMember(x => x.Count, opt => opt.Ignore())
                            .ForMember(x => x.Values, opt => opt.Ignore())
                            .ForMember(x => x.IsDetail, opt => opt.Ignore())
                            .ForMember(x => x.Links, opt => opt.Ignore());
            // For the ok view, the SystemHealth map below ignores only IsDetail and Links, so it
            // fills every other member that matches by name.
            CreateMap<OkData, SystemOkViewModel>()
                            .ForMember(x => x.Group, opt => opt.Ignore())
                            .ForMember(x => x.IsDetail, opt => opt.Ignore())
                            .ForMember(x => x.Id, opt => opt.Ignore())
                            .ForMember(x => x.Name, opt => opt.Ignore())
                            .ForMember(x => x.Links, opt => opt.Ignore());
            CreateMap<SystemHealth, SystemOkViewModel>()
                            .ForMember(x => x.IsDetail, opt => opt.Ignore())
                            .ForMember(x => x.Links, opt => opt.Ignore());
            // All GroupHealthViewModel members except Links are filled from GroupHealth by name
            // matching.
            CreateMap<GroupHealth, GroupHealthViewModel>()
                            .ForMember(x => x.Links, opt => opt.Ignore());
        }
    }
}
