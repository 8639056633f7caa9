/*
 * Creates AutoMapper maps in both directions between SystemInstanceProfile and InstanceProfile,
 * connecting DiscoveredType with Discovered and InstanceDefinition with Definition. Mapping a
 * model back into the entity ignores SerializedDiscoveredType, and an AfterMap step then keeps
 * InstanceDefinitionId in line with the mapped definition's key.
 */
using AutoMapper;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Profile;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;

namespace Predictor.EntityFramework.Mappers.SystemProfile;

/// <summary>
/// Mapping definitions for system instance profile related entities.
/// </summary>
public class SystemInstanceProfileMapperProfile : Profile
{
    /// <summary>
    /// Initializes a new instance of the SystemInstanceProfileMapperProfile class.
    /// </summary>
    public SystemInstanceProfileMapperProfile()
    {
        CreateMap<SystemInstanceProfile, InstanceProfile>()
            .ForMember(x => x.Discovered, opt => opt.MapFrom(src => src.DiscoveredType))
            .ForMember(x => x.Definition, opt => opt.MapFrom(src => src.InstanceDefinition))
            .ReverseMap()
            .ForMember(x => x.SerializedDiscoveredType, opt => opt.Ignore())
            .ForMember(x => x.DiscoveredType, opt => opt.MapFrom(src => src.Discovered))
            .ForMember(x => x.InstanceDefinition, opt => opt.MapFrom(src => src.Definition))
            .AfterMap((model, entity) =>
            {
                // This step applies only to the reverse map, after the other members are set. A
                // null InstanceDefinition or KeyId 0 skips it, so InstanceDefinitionId keeps its
                // value; KeyId 3 sets InstanceDefinitionId to 3.
                if (entity?.InstanceDefinition != null && entity.InstanceDefinition.KeyId != 0)
                {
                    entity.InstanceDefinitionId  = entity.InstanceDefinition.KeyId;
                }
            });
    }
}
