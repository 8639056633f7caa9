/*
 * Registers AutoMapper maps between model and entity systems. Model to entity goes through
 * SystemConverter, and entity to model flattens virtual type rows into their strings.
 */
using AutoMapper;
using Shared.EntityFramework.Mappers.Converters;
using Shared.EntityFramework.Services;
using System.Linq;

namespace Shared.EntityFramework.Mappers
{
    public class SystemMapperProfile : Profile
    {
        public SystemMapperProfile()
        {
            CreateMap<Models.System, Entities.System>()
                .ConvertUsing<SystemConverter>();

            CreateMap<Entities.System, Models.System>()
                .ForMember(x => x.VirtualTypes, src => src.MapFrom(src => src.VirtualTypes.Select(t => t.VirtualType)));

            // When one entity is copied onto another, the target keeps its own Id and Created
            // date.
            CreateMap<Entities.System, Entities.System>()
                .ForMember(x => x.Created, opt => opt.Ignore())
                .ForMember(x => x.Id, opt => opt.Ignore());

            // This map leaves the model's Created and LastModified unset, so they keep whatever
            // value they already held.
            CreateMap<Entities.BaseSystem, Models.System>()
                .ForMember(x => x.VirtualTypes, src => src.MapFrom(src => src.VirtualTypes.Select(t => t.VirtualType)))
                .ForMember(x => x.Created, opt => opt.Ignore()) // we already have the Created date, don't ever modify
                .ForMember(x => x.LastModified, opt => opt.Ignore()) // ignore last modified on conversion for server created objects;
                ;
        }
    }
}
