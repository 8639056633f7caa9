/*
 * Maps the model PlanStep to the entity PlanStep and back, matching members by name.
 */
using AutoMapper;
using Predictor.Models.Plan;

namespace Predictor.EntityFramework.Mappers.Plan;

public class PlanStepMapperProfile : Profile
{
    public PlanStepMapperProfile()
    {
        CreateMap<Models.Plan.PlanStep, Entities.Plan.PlanStep>()
            .ReverseMap();
    }
}
