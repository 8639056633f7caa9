/*
 * Sets up AutoMapper maps both ways between SystemDiskProfile and DiskProfile, linking
 * DiscoveredType with Discovered and DiskDefinition with Definition. In the model-to-entity
 * direction SerializedDiscoveredType is left out, and a final step fills DiskDefinitionId from the
 * mapped definition's key.
 */
using AutoMapper;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Profile;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;

namespace Predictor.EntityFramework.Mappers.SystemProfile;

/// <summary>
/// Mapping definitions for system disk profile related entities.
/// </summary>
public class SystemDiskProfileMapperProfile : Profile
{
    /// <summary>
    /// Initializes a new instance of the SystemDiskProfileMapperProfile class.
    /// </summary>
    public SystemDiskProfileMapperProfile()
    {
        CreateMap<SystemDiskProfile, DiskProfile>()
            .ForMember(x => x.Discovered, opt => opt.MapFrom(src => src.DiscoveredType))
            .ForMember(x => x.Definition, opt => opt.MapFrom(src => src.DiskDefinition))
            .ReverseMap()
            .ForMember(x => x.SerializedDiscoveredType, opt => opt.Ignore())
            .ForMember(x => x.DiscoveredType, opt => opt.MapFrom(src => src.Discovered))
            .ForMember(x => x.DiskDefinition, opt => opt.MapFrom(src => src.Definition))
            .AfterMap((model, entity) =>
            {
                // This belongs to the reverse map and runs after its members are mapped. When
                // DiskDefinition is null or its KeyId is 0, DiskDefinitionId is not changed here;
                // a KeyId of 15 gives DiskDefinitionId 15.
                if (entity?.DiskDefinition != null && entity.DiskDefinition.KeyId != 0)
                {
                    entity.DiskDefinitionId = entity.DiskDefinition?.KeyId;
                }
            });
    }
}
