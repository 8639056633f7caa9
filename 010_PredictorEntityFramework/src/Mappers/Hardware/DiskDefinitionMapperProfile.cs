/*
 * An AutoMapper profile that translates disk definitions between the domain model and its stored
 * forms: a shared key, a user-defined entity, and an entity definition. Rotational and solid-state
 * disks share one SeekTime column. For solid-state disks, the domain Overhead is written into
 * SeekTime and read back into Overhead. Rotational-only values are mapped only when Type is
 * Rotational. Reading back goes through the base-type map, whose Include lets both derived maps
 * inherit its Name, Platform, Id and Overhead rules. The self-maps at the end copy values onto
 * existing entities without touching their key or identity.
 */
using AutoMapper;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Entities.Hardware.Keys;
using Predictor.EntityFramework.Mappers.Converters.Hardware;
using Predictor.Models.Hardware;
using Predictor.Models.Profile;
using DiskDefinition = Predictor.Models.Hardware.DiskDefinition;

namespace Predictor.EntityFramework.Mappers.Hardware
{
    public class DiskDefinitionMapperProfile : Profile
    {
        public DiskDefinitionMapperProfile()
        {
            CreateMap<DiskDefinition, DiskDefinitionKey>();
            // Only Name is taken from a discovered disk; Platform and Id stay unset on the
            // resulting key.
            CreateMap<DiscoveredDisk, DiskDefinitionKey>()
                .ForMember(x => x.Platform, opt => opt.Ignore())
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ForMember(x => x.Name, opt => opt.MapFrom(src => src.Name));

            // The concrete stored type is chosen by DiskDefinitionConverter rather than by
            // member-wise mapping.
            CreateMap<DiskDefinition, BaseDiskDefinition>()
                .ConvertUsing<DiskDefinitionConverter>();
                
            // Key is built from the whole source through the DiskDefinition-to-key map, and KeyId
            // carries the domain Id. The entity's own Id is ignored. A solid-state disk with
            // Overhead 0.1 is stored with SeekTime 0.1.
            CreateMap<DiskDefinition, UserDefinedDiskDefinition>()
                .ForMember(x => x.Key, opt => opt.MapFrom(src => src))
                .ForMember(x => x.KeyId, opt => opt.MapFrom(src => src.Id))
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ForMember(x => x.SeekTime, opt => opt.MapFrom(definition => definition.Type == DiskType.Rotational ? definition.SeekTime : definition.Overhead))
                .ForMember(x => x.CacheHitRate, opt =>
                {
                    // When a Condition is false, AutoMapper skips the member, so a solid-state
                    // disk leaves CacheHitRate at the destination's current value.
                    opt.Condition(src => src.Type == DiskType.Rotational);
                    opt.MapFrom(src => src.CacheHitRate);
                })
                .ForMember(x => x.Rpm, opt =>
                {
                    opt.Condition(src => src.Type == DiskType.Rotational);
                    opt.MapFrom(src => src.Rpm);
                })
                .ForMember(x => x.Slip, opt => opt.Condition(src => src.Type == DiskType.Rotational))
                .ForMember(x => x.UserChangeCache, opt => opt.Condition(src => src.Type == DiskType.Rotational));

            // This map follows the same rules as the user-defined one, but Rpm is filled by name
            // matching under the rotational condition.
            CreateMap<DiskDefinition, Entities.Hardware.DiskDefinition>()
                .ForMember(x => x.Key, opt => opt.MapFrom(src => src))
                .ForMember(x => x.KeyId, opt => opt.MapFrom(src => src.Id))
                .ForMember(x => x.Id, opt => opt.Ignore())
                .ForMember(x => x.SeekTime, opt => opt.MapFrom(definition => definition.Type == DiskType.Rotational ? definition.SeekTime : definition.Overhead))
                .ForMember(x => x.CacheHitRate, opt =>
                {
                    opt.Condition(src => src.Type == DiskType.Rotational);
                    opt.MapFrom(src => src.CacheHitRate);
                })
                .ForMember(x => x.Rpm, opt => opt.Condition(src => src.Type == DiskType.Rotational))
                .ForMember(x => x.Slip, opt => opt.Condition(src => src.Type == DiskType.Rotational))
                .ForMember(x => x.UserChangeCache, opt => opt.Condition(src => src.Type == DiskType.Rotational));

            // Name and Platform come from the related Key, so the key must be loaded for them to
            // be filled. Overhead is restored from SeekTime only for solid-state disks.
            CreateMap<BaseDiskDefinition, DiskDefinition>()
                .ForMember(x => x.Name, opt => opt.MapFrom(src => src.Key.Name))
                .ForMember(x => x.Platform, opt => opt.MapFrom(src => src.Key.Platform))
                .ForMember(x => x.Id, opt => opt.MapFrom(src => src.KeyId))
                .ForMember(x => x.Overhead, opt =>
                {
                    opt.Condition(src => src.Type == DiskType.SolidState);
                    opt.MapFrom(src => src.SeekTime);
                })
                .Include<UserDefinedDiskDefinition, DiskDefinition>()
                .Include<Entities.Hardware.DiskDefinition, DiskDefinition>();
            
            // SeekTime is copied back only for rotational disks, because for solid-state disks
            // that column already fed Overhead in the base map.
            CreateMap<UserDefinedDiskDefinition, DiskDefinition>()
                .ForMember(x => x.CacheHitRate, opt => opt.Condition(src => src.Type == DiskType.Rotational))
                .ForMember(x => x.Rpm, opt => opt.Condition(src => src.Type == DiskType.Rotational))
                .ForMember(x => x.Slip, opt => opt.Condition(src => src.Type == DiskType.Rotational))
                .ForMember(x => x.UserChangeCache, opt => opt.Condition(src => src.Type == DiskType.Rotational))
                .ForMember(x => x.SeekTime, opt => opt.Condition(src => src.Type == DiskType.Rotational));
            CreateMap<Entities.Hardware.DiskDefinition, DiskDefinition>()
                .ForMember(x => x.CacheHitRate, opt => opt.Condition(src => src.Type == DiskType.Rotational))
                .ForMember(x => x.Rpm, opt => opt.Condition(src => src.Type == DiskType.Rotational))
                .ForMember(x => x.Slip, opt => opt.Condition(src => src.Type == DiskType.Rotational))
                .ForMember(x => x.UserChangeCache, opt => opt.Condition(src => src.Type == DiskType.Rotational))
                .ForMember(x => x.SeekTime, opt => opt.Condition(src => src.Type == DiskType.Rotational));

            
            // Separate mappings for update
            CreateMap<Entities.Hardware.DiskDefinition, Entities.Hardware.DiskDefinition>()
                .ForMember(x => x.KeyId, opt => opt.Ignore())
                .ForMember(x => x.Key, opt => opt.Ignore())
                .ForMember(x => x.Id, opt => opt.Ignore());

            // Ignoring Key, KeyId and Id lets an update overwrite the stored values without
            // changing which key row the entity points to.
            CreateMap<UserDefinedDiskDefinition, UserDefinedDiskDefinition>()
                .ForMember(x => x.KeyId, opt => opt.Ignore())
                .ForMember(x => x.Key, opt => opt.Ignore())
                .ForMember(x => x.Id, opt => opt.Ignore());
        }
    }
}
