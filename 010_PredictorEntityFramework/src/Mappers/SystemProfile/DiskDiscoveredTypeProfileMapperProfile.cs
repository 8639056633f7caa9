/*
 * Maps discovered disk types to DiscoveredDisk and back, qualifying the model type with
 * Models.Profile to name it explicitly.
 */
using Predictor.EntityFramework.Entities.Profile;
using Predictor.Models.Profile;

namespace Predictor.EntityFramework.Mappers.SystemProfile;

using AutoMapper;

public class DiskDiscoveredTypeProfileMapperProfile : Profile
{
    public DiskDiscoveredTypeProfileMapperProfile()
    {
        CreateMap<DiskDiscoveredType, Models.Profile.DiscoveredDisk>()
            .ReverseMap();
    }
}
