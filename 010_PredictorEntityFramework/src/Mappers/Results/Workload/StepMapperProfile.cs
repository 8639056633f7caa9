/*
 * Maps a workload result step model to its entity and back. The model-to-entity map does not
 * assign the entity's Id or WorkloadResultId.
 */
using AutoMapper;

namespace Predictor.EntityFramework.Mappers.Results.Workload
{
    public class StepMapperProfile : Profile
    {
        public StepMapperProfile()
        {
            CreateMap<Models.Results.Workload.Step, Entities.Results.Workload.Step>()
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ForMember(x => x.WorkloadResultId, opt => opt.Ignore())
                .ReverseMap();
        }
    }
}
