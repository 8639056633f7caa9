/*
 * Maps discovered CPU types to DiscoveredCpu and back, with members matched by name and no custom
 * rules.
 */
using Predictor.EntityFramework.Entities.Profile;
using Predictor.Models.Profile;

namespace Predictor.EntityFramework.Mappers.SystemProfile;

using AutoMapper;

public class CpuDiscoveredTypeProfileMapperProfile : Profile
{
    public CpuDiscoveredTypeProfileMapperProfile()
    {
        CreateMap<CpuDiscoveredType, DiscoveredCpu>()
            .ReverseMap();
    }
}
