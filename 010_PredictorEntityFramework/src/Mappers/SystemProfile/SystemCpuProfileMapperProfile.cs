/*
 * Registers two-way AutoMapper maps between SystemCpuProfile and CpuProfile, matching
 * DiscoveredType to Discovered and CpuDefinition to Definition. When a model is mapped back into
 * the entity, SerializedDiscoveredType is ignored and CpuDefinitionId is then set from the mapped
 * definition's key.
 */
using AutoMapper;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Profile;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;

namespace Predictor.EntityFramework.Mappers.SystemProfile;

/// <summary>
/// Mapping definitions for system CPU profile related entities.
/// </summary>
public class SystemCpuProfileMapperProfile : Profile
{
    /// <summary>
    /// Initializes a new instance of the SystemCpuProfileMapperProfile class.
    /// </summary>
    public SystemCpuProfileMapperProfile()
    {
        CreateMap<SystemCpuProfile, CpuProfile>()
            .ForMember(x => x.Discovered, opt => opt.MapFrom(src => src.DiscoveredType))
            .ForMember(x => x.Definition, opt => opt.MapFrom(src => src.CpuDefinition))
            .ReverseMap()
            .ForMember(x => x.SerializedDiscoveredType, opt => opt.Ignore())
            .ForMember(x => x.DiscoveredType, opt => opt.MapFrom(src => src.Discovered))
            .ForMember(x => x.CpuDefinition, opt => opt.MapFrom(src => src.Definition))
            .AfterMap((model, entity) =>
            {
                // This runs after every other member of the reverse map has been set. A null
                // CpuDefinition or a KeyId of 0 skips the assignment; a KeyId of 7 leaves the
                // entity with CpuDefinitionId 7.
                if (entity?.CpuDefinition != null && entity.CpuDefinition.KeyId != 0)
                {
                    entity.CpuDefinitionId  = entity.CpuDefinition.KeyId;
                }
            });
    }
}
