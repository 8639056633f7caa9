using AutoMapper;

namespace Predictor.EntityFramework.Mappers;

public class PredictionMapperProfile : Profile
{
    public PredictionMapperProfile()
    {
        // The Ignore and the Condition come before ReverseMap, so they apply only when writing a
        // record: PlanId is skipped, and a model without a result leaves the stored one in place.
        CreateMap<Models.Prediction, Entities.Prediction>()
            .ForMember(x => x.PlanId, opt => opt.Ignore())
            .ForMember(x => x.Result, opt => opt.Condition(src => src.Result != null))
            .ReverseMap()
            ;
    }
}
