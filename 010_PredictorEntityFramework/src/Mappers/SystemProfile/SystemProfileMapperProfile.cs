/*
 * Configures AutoMapper maps between the single stored system profile entity and the physical and
 * cloud profile models. Mapping the entity to the base model goes through SystemProfileConverter.
 * Each concrete model maps both ways; when mapped back to the entity, the members the other kind
 * uses are ignored, and child profiles are stamped with the parent's Id.
 */
using AutoMapper;
using Predictor.EntityFramework.Mappers.Converters.Profile;

namespace Predictor.EntityFramework.Mappers.SystemProfile
{
    public class SystemProfileMapperProfile : Profile
    {
        public SystemProfileMapperProfile()
        {
            // SystemProfileConverter builds the whole result for the base model type.
            CreateMap<Entities.Profile.SystemProfile, Models.Profile.SystemProfile>()
                .ForMember(x => x.System, opt => opt.MapFrom(src => src.System)).ConvertUsing<SystemProfileConverter>();

            // Model to entity leaves InstanceProfile unset, since a physical profile has no
            // instance.
            CreateMap<Entities.Profile.SystemProfile, Models.Profile.PhysicalSystemProfile>()
                .ForMember(x => x.Cpu, opt => opt.MapFrom(src => src.CpuProfile))
                .ForMember(x => x.Controllers, opt => opt.MapFrom(src => src.ControllerProfiles))
                .ForMember(x => x.Disks, opt => opt.MapFrom(src => src.DiskProfiles))
                .ReverseMap()
                .ForMember(x => x.InstanceProfile, opt => opt.Ignore())
                .ForMember(x => x.CpuProfile, opt => opt.MapFrom(src => src.Cpu))
                .ForMember(x => x.ControllerProfiles, opt => opt.MapFrom(src => src.Controllers))
                .ForMember(x => x.DiskProfiles, opt => opt.MapFrom(src => src.Disks))
                .AfterMap((profile, systemProfile) =>
                {
                    // After mapping, each child's SystemProfileId takes the entity's Id, so an Id
                    // of 5 gives every child 5.
                    if (systemProfile is { CpuProfile: not null })
                        systemProfile.CpuProfile.SystemProfileId = systemProfile.Id;

                    // A null collection is skipped, so a profile without controllers still maps.
                    if (systemProfile?.ControllerProfiles != null)
                        foreach (var x in systemProfile.ControllerProfiles)
                            x.SystemProfileId = systemProfile.Id;

                    if (systemProfile?.DiskProfiles != null)
                        foreach (var x in systemProfile.DiskProfiles)
                            x.SystemProfileId = systemProfile.Id;
                });

            // Model to entity leaves CpuProfile and ControllerProfiles unset, since a cloud
            // profile carries neither.
            CreateMap<Entities.Profile.SystemProfile, Models.Profile.CloudSystemProfile>()
                .ForMember(x => x.Instance, opt => opt.MapFrom(src => src.InstanceProfile))
                .ForMember(x => x.Disks, opt => opt.MapFrom(src => src.DiskProfiles))
                .ReverseMap()
                .ForMember(x => x.CpuProfile, opt => opt.Ignore())
                .ForMember(x => x.ControllerProfiles, opt => opt.Ignore())
                .ForMember(x => x.InstanceProfile, opt => opt.MapFrom(src => src.Instance))
                .ForMember(x => x.DiskProfiles, opt => opt.MapFrom(src => src.Disks))
                .AfterMap((profile, systemProfile) =>
                {
                    // The instance child gets the parent's Id as its SystemProfileId, as the
                    // physical branch does for CPU.
                    if (systemProfile is { InstanceProfile: not null })
                        systemProfile.InstanceProfile.SystemProfileId = systemProfile.Id;

                    if (systemProfile?.DiskProfiles != null)
                        foreach (var x in systemProfile.DiskProfiles)
                            x.SystemProfileId = systemProfile.Id;
                });
        }
    }
}
