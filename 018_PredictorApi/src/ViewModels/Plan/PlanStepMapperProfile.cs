/*
 * Maps plan steps both ways, pairing StepCount with Count and StepType with Type because the names
 * differ. The reverse map repeats the pairing explicitly for the model-to-view direction.
 */
using AutoMapper;
using Predictor.Models.Plan;

namespace Predictor.Api.ViewModels.Plan
{
    public class PlanStepMapperProfile : AutoMapper.Profile
    {
        public PlanStepMapperProfile()
        {
            CreateMap<PlanStepViewModel, PlanStep>()
                .ForMember(x => x.Count, opt => opt.MapFrom(src => src.StepCount))
                .ForMember(x => x.Type, opt => opt.MapFrom(src => src.StepType))
                .ReverseMap()
                .ForMember(x => x.StepCount, opt => opt.MapFrom(src => src.Count))
                .ForMember(x => x.StepType, opt => opt.MapFrom(src => src.Type));
        }
    }
}
