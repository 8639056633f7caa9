/*
 * Maps a CPU result workload model to its entity and back. The entity's Id and StepId are not
 * assigned from the model when mapping to the entity.
 */
using AutoMapper;

namespace Predictor.EntityFramework.Mappers.Results.Cpu
{
    public class WorkloadMapperProfile : Profile
    {
        public WorkloadMapperProfile()
        {
            CreateMap<Models.Results.Cpu.Workload, Entities.Results.Cpu.Workload>()
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ForMember(x => x.StepId, opt => opt.Ignore())
                .ReverseMap();
        }
    }
}
