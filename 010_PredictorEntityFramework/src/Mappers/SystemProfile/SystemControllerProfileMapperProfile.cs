/*
 * Defines AutoMapper maps in both directions between SystemControllerProfile and
 * ControllerProfile, pairing DiscoveredType with Discovered and ControllerDefinition with
 * Definition. The reverse map, model to entity, skips SerializedDiscoveredType and then copies the
 * mapped definition's key into ControllerDefinitionId.
 */
using AutoMapper;
using Predictor.EntityFramework.Entities.Profile;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;

namespace Predictor.EntityFramework.Mappers.SystemProfile;

/// <summary>
/// Mapping definitions for system controller profile related entities.
/// </summary>
public class SystemControllerProfileMapperProfile : Profile
{
    /// <summary>
    /// Initializes a new instance of the SystemControllerProfileMapperProfile class.
    /// </summary>
    public SystemControllerProfileMapperProfile()
    {
        CreateMap<SystemControllerProfile, ControllerProfile>()
            .ForMember(x => x.Discovered, opt => opt.MapFrom(src => src.DiscoveredType))
            .ForMember(x => x.Definition, opt => opt.MapFrom(src => src.ControllerDefinition))
            .ReverseMap()
            .ForMember(x => x.SerializedDiscoveredType, opt => opt.Ignore())
            .ForMember(x => x.DiscoveredType, opt => opt.MapFrom(src => src.Discovered))
            .ForMember(x => x.ControllerDefinition, opt => opt.MapFrom(src => src.Definition))
            .AfterMap((model, entity) =>
            {
                // This AfterMap is attached after ReverseMap, so it runs only when mapping a model
                // into the entity. A missing definition or one with KeyId 0 leaves
                // ControllerDefinitionId untouched by this step, while KeyId 42 sets it to 42.
                if (entity?.ControllerDefinition != null && entity.ControllerDefinition.KeyId != 0)
                {
                    entity.ControllerDefinitionId = entity.ControllerDefinition?.KeyId;
                }
            });
    }
}
