/*
 * Maps a workload resource between model and entity, storing the ResourceType enum as an int and
 * casting it back when mapping to the model.
 */
using AutoMapper;

namespace Predictor.EntityFramework.Mappers.Results.Workload
{
    public class ResourceMapperProfile : Profile
    {
        public ResourceMapperProfile()
        {
            CreateMap<Models.Results.Workload.Resource, Entities.Results.Workload.Resource>()
                .ForMember(x => x.Type, opt => opt.MapFrom(src => (int)src.Type))
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ForMember(x => x.IoBreakdownId, opt => opt.Ignore())
                .ForMember(x => x.IoBreakdownType, opt => opt.Ignore())
                .ReverseMap()
                .ForMember(x => x.Type, opt => opt.MapFrom(src => (Predictor.Models.Results.Workload.ResourceType)src.Type));
        }
    }
}
