/*
 * Configures AutoMapper conversions between system profile domain models and their view models.
 * Physical and cloud profiles are flattened, so the nested System's Id and Name sit directly on
 * the view model and LastModified becomes Unix milliseconds. Their reverse maps rebuild the System
 * and date from those values. Rebuilding System depends on the view-model-to-System map at the
 * top. The base SystemProfile type goes through a custom converter in both directions, and Links
 * is never filled from the domain.
 */
using Extensions;
using AutoMapper;
using Predictor.Models.Profile;
using Core.Api.ViewModels;
using Shared.Models;

namespace Predictor.Api.ViewModels.Profile;

public class SystemProfileMapperProfile : AutoMapper.Profile
{
    public SystemProfileMapperProfile()
    {
        // Only Id and Name are copied; every other System member is explicitly ignored, so a
        // System built from a view model leaves them unset and AutoMapper configuration validation
        // does not report them as unmapped.
        CreateMap<SystemProfileViewModel, Shared.Models.System>()
            .ForMember(x => x.Id, opt => opt.MapFrom(src => src.Id))
            .ForMember(x => x.Name, opt => opt.MapFrom(src => src.Name))
            .ForMember(x => x.LastModified, opt => opt.Ignore())
            .ForMember(x => x.Platform, opt => opt.Ignore())
            .ForMember(x => x.PerformanceMonitorSupported, opt => opt.Ignore())
            .ForMember(x => x.CapacityPlansSupported, opt => opt.Ignore())
            .ForMember(x => x.SecondaryId, opt => opt.Ignore())
            .ForMember(x => x.Type, opt => opt.Ignore())
            .ForMember(x => x.VirtualTypes, opt => opt.Ignore())
            .ForMember(x => x.Created, opt => opt.Ignore());

        // Both directions for the base type are delegated to SystemProfileConverter instead of
        // member rules, so changes to how the base type maps belong in that converter.
        CreateMap<SystemProfile, SystemProfileViewModel>()
            .ConvertUsing<SystemProfileConverter>();

        CreateMap<SystemProfileViewModel, SystemProfile>()
            .ConvertUsing<SystemProfileConverter>();

        // The forward map turns LastModified into epoch milliseconds; one second after the Unix
        // epoch gives 1000. The reverse map passes the whole view model as the source for System,
        // which the first map reduces to Id and Name, and converts the milliseconds back with
        // ToDateTime. The domain Id is ignored on the way back, so identity arrives only through
        // System.
        CreateMap<PhysicalSystemProfile, PhysicalSystemProfileViewModel>()
            .ForMember(x => x.Id, opt => opt.MapFrom(src => src.System.Id))
            .ForMember(x => x.Name, opt => opt.MapFrom(src => src.System.Name))
            .ForMember(x => x.LastModified, opt => opt.MapFrom(src => src.LastModified.ToUnixTimeMilliseconds()))
            .ForMember(x => x.Controllers, opt => opt.MapFrom(src => src.Controllers))
            .ForMember(x => x.Disks, opt => opt.MapFrom(src => src.Disks))
            .ForMember(x => x.Links, opt => opt.Ignore())
            .ReverseMap()
            .ForMember(x => x.System, opt => opt.MapFrom(src => src))
            .ForMember(x => x.LastModified, opt => opt.MapFrom(src => src.LastModified.ToDateTime()))
            .ForMember(x => x.Controllers, opt => opt.MapFrom(src => src.Controllers))
            .ForMember(x => x.Disks, opt => opt.MapFrom(src => src.Disks))
            .ForMember(x => x.Id, opt => opt.Ignore());

        // Same shape as the physical map, but it carries Instance instead of Controllers; Instance
        // and Disks are mapped in both directions.
        CreateMap<CloudSystemProfile, CloudSystemProfileViewModel>()
            .ForMember(x => x.Id, opt => opt.MapFrom(src => src.System.Id))
            .ForMember(x => x.Name, opt => opt.MapFrom(src => src.System.Name))
            .ForMember(x => x.LastModified, opt => opt.MapFrom(src => src.LastModified.ToUnixTimeMilliseconds()))
            .ForMember(x => x.Disks, opt => opt.MapFrom(src => src.Disks))
            .ForMember(x => x.Links, opt => opt.Ignore())
            .ForMember(x => x.Instance, opt => opt.MapFrom(src => src.Instance))
            .ReverseMap()
            .ForMember(x => x.System, opt => opt.MapFrom(src => src))
            .ForMember(x => x.LastModified, opt => opt.MapFrom(src => src.LastModified.ToDateTime()))
            .ForMember(x => x.Disks, opt => opt.MapFrom(src => src.Disks))
            .ForMember(x => x.Instance, opt => opt.MapFrom(src => src.Instance))
            .ForMember(x => x.Id, opt => opt.Ignore());

        // One-way summary map with no ReverseMap, so this profile gives no way to turn an overview
        // view model back into a SystemProfile.
        CreateMap<SystemProfile, SystemProfileOverviewViewModel>()
            .ForMember(x => x.Id, opt => opt.MapFrom(src => src.System.Id))
            .ForMember(x => x.Name, opt => opt.MapFrom(src => src.System.Name))
            .ForMember(x => x.LastModified, opt => opt.MapFrom(src => src.LastModified.ToUnixTimeMilliseconds()))
            .ForMember(x => x.Links, opt => opt.Ignore());
    }
}
