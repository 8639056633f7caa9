/*
 * Maps prediction steps between model and entity both ways, matching members by name with no
 * custom rules.
 */
using AutoMapper;

using Predictor.EntityFramework.Entities;
using Predictor.Models;

namespace Predictor.EntityFramework.Mappers;

public class PredictionStepMapperProfile : Profile
{
    public PredictionStepMapperProfile()
    {
        CreateMap<Models.PredictionStep, Entities.PredictionStep>()
            .ReverseMap();
    }
}
