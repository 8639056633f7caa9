/*
 * Maps an IO result step model to its entity and back. The model-to-entity map does not assign the
 * entity's Id or IoResultId.
 */
using AutoMapper;

namespace Predictor.EntityFramework.Mappers.Results.Io
{
    public class StepMapperProfile : Profile
    {
        public StepMapperProfile()
        {
            CreateMap<Models.Results.Io.Step, Entities.Results.Io.Step>()
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ForMember(x => x.IoResultId, opt => opt.Ignore())
                .ReverseMap();
        }
    }
}
