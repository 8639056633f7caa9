/*
 * Maps discovered instance types to DiscoveredInstance and back, matching members by name with no
 * extra configuration.
 */
using Predictor.EntityFramework.Entities.Profile;
using Predictor.Models.Profile;

namespace Predictor.EntityFramework.Mappers.SystemProfile;

using AutoMapper;

public class InstanceDiscoveredTypeProfileMapperProfile : Profile
{
    public InstanceDiscoveredTypeProfileMapperProfile()
    {
        CreateMap<InstanceDiscoveredType, DiscoveredInstance>()
            .ReverseMap();
    }
}
