/*
 * AutoMapper profile that maps a prediction plan onto a prediction model. Systems are mapped
 * through their own maps, while the steps are left unmapped.
 */
using AutoMapper;
using Predictor.Models.Plan;
using System;

namespace Predictor.Services.Solve.Mappers
{
    public class PredictionModelMapperProfile
        : Profile
    {
        public PredictionModelMapperProfile()
        {
            CreateMap<PredictionPlan, Predictor.Models.PredictionModel>()
                .ForMember(x => x.Systems, opt => opt.MapFrom(src => src.Systems))
                .ForMember(x => x.Steps, opt => opt.Ignore())
                .ForMember(x => x.StepLabel, opt => opt.MapFrom(src => src.Steps.Type == StepType.Custom ? src.Steps.CustomLabel : src.Steps.Type.ToString()));
        }
    }
}
