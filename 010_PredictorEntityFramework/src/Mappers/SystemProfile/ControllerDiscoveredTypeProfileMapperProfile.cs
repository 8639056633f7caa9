/*
 * Maps discovered controller types to DiscoveredController and back, leaving the Disks collection
 * unset on the forward mapping instead of matching it by name.
 */
using Predictor.EntityFramework.Entities.Profile;
using Predictor.Models.Profile;

namespace Predictor.EntityFramework.Mappers.SystemProfile;

using AutoMapper;

public class ControllerDiscoveredTypeProfileMapperProfile : Profile
{
    public ControllerDiscoveredTypeProfileMapperProfile()
    {
        CreateMap<ControllerDiscoveredType, DiscoveredController>()
            .ForMember(x => x.Disks, opt => opt.Ignore())
            .ReverseMap();
    }
}
