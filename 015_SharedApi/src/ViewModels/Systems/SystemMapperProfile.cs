using AutoMapper;
using Shared.Models;
using System.Linq;

namespace Shared.Api.ViewModels.Systems
{
    /// <summary>
    /// Every mapping ignores Links, because the HAL links depend on routes and are added after
    /// mapping.
    /// </summary>
    public class SystemMapperProfile : Profile
    {
        public SystemMapperProfile()
        {
            CreateMap<ISystem, BaseSystemViewModel>()
                .ForMember(x => x.Links, opt => opt.Ignore());

            CreateMap<Models.System, SystemViewModel>()
                .ForMember(x => x.Links, opt => opt.Ignore())
                .ForMember(x => x.MetricsId, opt => opt.MapFrom(src => src.SecondaryId))
                .AfterMap((src, dst) =>
                {
                    //XML serialization doesn't like string arrays with no items. This allows us to send back a null string array
                    //instead of an empty one which breaks serialization
                    if (dst.VirtualTypes != null && !dst.VirtualTypes.Any())
                    {
                        dst.VirtualTypes = null;
                    }
                })
                .ReverseMap()
                .ForMember(x => x.SecondaryId, opt => opt.MapFrom(src => src.MetricsId));

            CreateMap<IExtendedSystem, SystemViewModel>()
                .ForMember(x => x.Links, opt => opt.Ignore())
                .ForMember(x => x.MetricsId, opt => opt.Ignore())
                .AfterMap((src, dst) =>
                {
                    //XML serialization doesn't like string arrays with no items. This allows us to send back a null string array
                    //instead of an empty one which breaks serialization
                    if (dst.VirtualTypes != null && !dst.VirtualTypes.Any())
                    {
                        dst.VirtualTypes = null;
                    }
                })
                .ReverseMap();

            // Groups map only their scalar fields; Links are left for the caller.
            CreateMap<SystemGroup, SystemGroupOverviewViewModel>()
                .ForMember(x => x.Links, opt => opt.Ignore());
        }
    }
}
