/*
 * Maps Prediction between model and entity; the entity's PlanId is never written from the model.
 */
using AutoMapper;

namespace Predictor.EntityFramework.Mappers;

public class PredictionMapperProfile : Profile
{
    public PredictionMapperProfile()
    {
        CreateMap<Models.Prediction, Entities.Prediction>()
            .ForMember(x => x.PlanId, opt => opt.Ignore())
            .ReverseMap()
            ;
    }
}
