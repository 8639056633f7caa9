/*
 * Translates between disk definition view models and the DiskDefinition model in both directions,
 * for solid-state and rotational disks. The model's Overhead and SeekTime carry different meanings
 * per disk kind: a solid-state view model's SeekTime is stored in Overhead, while a rotational one
 * maps SeekTime directly. Each map into DiskDefinition fixes Type from the map chosen, not from
 * the source, and ignores the fields that belong to the other disk kind.
 */
using AutoMapper;
using Predictor.Models.Hardware;

namespace Predictor.Api.ViewModels.Hardware;

public class DiskDefinitionMapperProfile : AutoMapper.Profile
{
    public DiskDefinitionMapperProfile()
    {
        // Edit input for a solid-state disk: the source's SeekTime goes into Overhead, Type is
        // always SolidState and IsUserDefined is always true.
        CreateMap<EditDiskDefinitionInputViewModel, DiskDefinition>()
            .ForMember(x => x.Id, opt => opt.Ignore())
            .ForMember(x => x.Type, opt => opt.MapFrom(src => DiskType.SolidState))
            .ForMember(x => x.IsUserDefined, opt => opt.MapFrom(src => true))
            .ForMember(x => x.Rpm, opt => opt.Ignore())
            .ForMember(x => x.CacheHitRate, opt => opt.Ignore())
            .ForMember(x => x.Slip, opt => opt.Ignore())
            .ForMember(x => x.UserChangeCache, opt => opt.Ignore())
            .ForMember(x => x.Overhead, opt => opt.MapFrom(src => src.SeekTime))
            .ForMember(x => x.SeekTime, opt => opt.Ignore())
            .AfterMap((viewModel, model) =>
            {
                // Ignored members keep whatever the destination already held when mapping onto an
                // existing definition, so these rotational-only values are reset here to their
                // defaults.
                model.Rpm = default;
                model.CacheHitRate = default;
                model.Slip = default;
                model.UserChangeCache = default;
            });

        // Edit input for a rotational disk: Slip is always false and UserChangeCache always true,
        // while Overhead is ignored and keeps its previous value on an existing definition.
        CreateMap<EditRotationalDiskDefinitionInputViewModel, DiskDefinition>()
            .ForMember(x => x.Id, opt => opt.Ignore())
            .ForMember(x => x.Type, opt => opt.MapFrom(src => DiskType.Rotational))
            .ForMember(x => x.IsUserDefined, opt => opt.MapFrom(src => true))
            .ForMember(x => x.Slip, opt => opt.MapFrom(src => false))
            .ForMember(x => x.UserChangeCache, opt => opt.MapFrom(src => true))
            .ForMember(x => x.Overhead, opt => opt.Ignore());

        // Choosing the view model for a definition is left entirely to
        // DiskDefinitionViewModelConverter.
        CreateMap<DiskDefinition, BaseDiskDefinitionViewModel>()
            .ConvertUsing<DiskDefinitionViewModelConverter>();

        // Include sends a source whose runtime type is one of the two derived view models to that
        // type's own map, so this base map applies its ignores only to any other source.
        CreateMap<BaseDiskDefinitionViewModel, DiskDefinition>()
            .Include<DiskDefinitionViewModel, DiskDefinition>()
            .Include<RotationalDiskDefinitionViewModel, DiskDefinition>()
            .ForMember(x => x.Type, opt => opt.Ignore())
            .ForMember(x => x.IsUserDefined, opt => opt.Ignore())
            .ForMember(x => x.Rpm, opt => opt.Ignore())
            .ForMember(x => x.CacheHitRate, opt => opt.Ignore())
            .ForMember(x => x.Slip, opt => opt.Ignore())
            .ForMember(x => x.UserChangeCache, opt => opt.Ignore())
            .ForMember(x => x.SeekTime, opt => opt.Ignore())
            .ForMember(x => x.Overhead, opt => opt.Ignore());

        // The solid-state view model shows Overhead as SeekTime, and Rotational is computed from
        // Type. In reverse, that flag is never read, and Type is always set to SolidState.
        CreateMap<DiskDefinition, DiskDefinitionViewModel>()
            .ForMember(x => x.Links, opt => opt.Ignore())
            .ForMember(x => x.UserDefined, opt => opt.MapFrom(src => src.IsUserDefined))
            .ForMember(x => x.Rotational, opt => opt.MapFrom(src => src.Type == DiskType.Rotational))
            .ForMember(x => x.SeekTime, opt => opt.MapFrom(src => src.Overhead))
            .ReverseMap()
            .ForMember(x => x.IsUserDefined, opt => opt.MapFrom(src => src.UserDefined))
            .ForMember(x => x.Type, opt => opt.MapFrom(src => DiskType.SolidState))
            .ForMember(x => x.Rpm, opt => opt.Ignore())
            .ForMember(x => x.CacheHitRate, opt => opt.Ignore())
            .ForMember(x => x.Slip, opt => opt.Ignore())
            .ForMember(x => x.UserChangeCache, opt => opt.Ignore())
            .ForMember(x => x.SeekTime, opt => opt.Ignore())
            .ForMember(x => x.Overhead, opt => opt.MapFrom(src => src.SeekTime));

        // The rotational reverse map always sets Type to Rotational and leaves Slip,
        // UserChangeCache and Overhead untouched.
        CreateMap<DiskDefinition, RotationalDiskDefinitionViewModel>()
            .ForMember(x => x.Links, opt => opt.Ignore())
            .ForMember(x => x.UserDefined, opt => opt.MapFrom(src => src.IsUserDefined))
            .ForMember(x => x.Rotational, opt => opt.MapFrom(src => src.Type == DiskType.Rotational))
            .ForMember(x => x.CacheHitRate, opt => opt.MapFrom(src => src.CacheHitRate))
            .ForMember(x => x.Rpm, opt => opt.MapFrom(src => src.Rpm))
            .ForMember(x => x.SeekTime, opt => opt.MapFrom(src => src.SeekTime))
            .ReverseMap()
            .ForMember(x => x.IsUserDefined, opt => opt.MapFrom(src => src.UserDefined))
            .ForMember(x => x.Type, opt => opt.MapFrom(src => DiskType.Rotational))
            .ForMember(x => x.CacheHitRate, opt => opt.MapFrom(src => src.CacheHitRate))
            .ForMember(x => x.Rpm, opt => opt.MapFrom(src => src.Rpm))
            .ForMember(x => x.Slip, opt => opt.Ignore())
            .ForMember(x => x.UserChangeCache, opt => opt.Ignore())
            .ForMember(x => x.SeekTime, opt => opt.MapFrom(src => src.SeekTime))
            .ForMember(x => x.Overhead, opt => opt.Ignore());
    }
}
