/*
 * Maps PlanWorkload between the model and entity types both ways, matching members by name.
 */
using AutoMapper;
using Predictor.Models.Plan;

namespace Predictor.EntityFramework.Mappers.Plan;

public class PlanWorkloadMapperProfile : Profile
{
    public PlanWorkloadMapperProfile()
    {
        CreateMap<Models.Plan.PlanWorkload, Entities.Plan.PlanWorkload>()
            .ReverseMap();
    }
}
