/*
 * Configures AutoMapper conversions for demands: from edit input to the Demand model, and between
 * Demand and its HAL view model in both directions.
 */
using AutoMapper;
using Predictor.Models.Calendar;

namespace Predictor.Api.ViewModels.Calendar;

public class DemandMapperProfile : AutoMapper.Profile
{
    public DemandMapperProfile()
    {
        // Id is ignored, so an update never overwrites the target's key. Each nullable input
        // becomes 0 when it is null; for example, a missing GrowthRate maps as 0.
        CreateMap<EditDemandViewModel, Demand>()
            .ForMember(x => x.Id, opt => { opt.Ignore(); })
            .ForMember(x => x.StartMonth, opt => { opt.MapFrom(src => src.StartMonth.GetValueOrDefault()); })
            .ForMember(x => x.StartYear, opt => { opt.MapFrom(src => src.StartYear.GetValueOrDefault()); })
            .ForMember(x => x.EndMonth, opt => { opt.MapFrom(src => src.EndMonth.GetValueOrDefault()); })
            .ForMember(x => x.EndYear, opt => { opt.MapFrom(src => src.EndYear.GetValueOrDefault()); })
            .ForMember(x => x.GrowthRate, opt => { opt.MapFrom(src => src.GrowthRate.GetValueOrDefault()); });
            
        // Links is left for DemandModelFactory to fill. ReverseMap also lets a view model map back
        // to Demand.
        CreateMap<Demand, DemandViewModel>()
            .ForMember(x => x.Links, opt => { opt.Ignore(); })
            .ReverseMap();
    }
}
