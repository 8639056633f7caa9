/*
 * Maps a CPU result step model to its entity and back. The model-to-entity map does not assign the
 * entity's Id or CpuResultId.
 */
using AutoMapper;

namespace Predictor.EntityFramework.Mappers.Results.Cpu
{
    public class StepMapperProfile : Profile
    {
        public StepMapperProfile()
        {
            CreateMap<Models.Results.Cpu.Step, Entities.Results.Cpu.Step>()
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ForMember(x => x.CpuResultId, opt => opt.Ignore())
                .ReverseMap();
        }
    }
}
