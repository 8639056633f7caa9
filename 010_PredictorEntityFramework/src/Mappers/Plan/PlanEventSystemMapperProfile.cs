/*
 * Maps the plan event system interface between model and entity through PlanEventSystemConverter
 * in each direction. The concrete PlanEventSystem and PlanEventHostSystem classes are mapped both
 * ways by matching member names.
 */
using AutoMapper;
using Predictor.EntityFramework.Mappers.Converters.Plan;

namespace Predictor.EntityFramework.Mappers.Plan;

public class PlanEventSystemMapperProfile : Profile
{
    public PlanEventSystemMapperProfile()
    {
        CreateMap<Models.Plan.IPlanEventSystem, Entities.Plan.IPlanEventSystem>()
            .ConvertUsing<PlanEventSystemConverter>();
            
        CreateMap<Entities.Plan.IPlanEventSystem, Models.Plan.IPlanEventSystem>()
            .ConvertUsing<PlanEventSystemConverter>();
        
        CreateMap<Models.Plan.PlanEventSystem, Entities.Plan.PlanEventSystem>()
            .ReverseMap();
        
        CreateMap<Models.Plan.PlanEventHostSystem, Entities.Plan.PlanEventHostSystem>()
            .ReverseMap();
    }
}
