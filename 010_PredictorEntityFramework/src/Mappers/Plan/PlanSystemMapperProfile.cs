/*
 * Maps PlanBaseSystem and PlanSystem between model and entity in both directions, using name
 * matching with no custom rules.
 */
using AutoMapper;

namespace Predictor.EntityFramework.Mappers.Plan;

public class PlanSystemMapperProfile : Profile
{
    public PlanSystemMapperProfile()
    {
        CreateMap<Models.Plan.PlanBaseSystem, Entities.Plan.PlanBaseSystem>()
            .ReverseMap();

        CreateMap<Models.Plan.PlanSystem, Entities.Plan.PlanSystem>()
            .ReverseMap();
    }
}
