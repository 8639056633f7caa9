/*
 * Maps a family of advice model classes onto one flat advice entity, and hands the reverse
 * direction to a converter. The BaseAdvice and WorkloadAdvice maps use Include, so mapping through
 * a base-typed reference picks the map of the object's runtime subtype. Each subtype map inherits
 * the member rules of the maps that include it. It then overrides only the one or two entity
 * members its own advice carries. Fractions and disks come from the WorkloadAdvice map, and every
 * other entity column is explicitly ignored.
 */
using System.Collections.Generic;

using AutoMapper;

using Predictor.EntityFramework.Mappers.Converters;

namespace Predictor.EntityFramework.Mappers.Results.Workload;

public class AdviceMapperProfile : Profile
{
    public AdviceMapperProfile()
    {
        // The WorkloadAdvice map ignores CpuService, and this rule overrides that for this
        // subtype. CpuFraction, IoFraction and Disks still come from the WorkloadAdvice rules.
        CreateMap<Models.Results.Workload.Advice.CpuServiceAdvice, Entities.Results.Workload.Advice>()
            .ForMember(x => x.CpuService, opt => opt.MapFrom(src => src.CpuService));

        CreateMap<Models.Results.Workload.Advice.CpuQueuingAdvice, Entities.Results.Workload.Advice>()
            .ForMember(x => x.CpuDelay, opt => opt.MapFrom(src => src.CpuDelay));

        CreateMap<Models.Results.Workload.Advice.IoServiceAdvice, Entities.Results.Workload.Advice>()
            .ForMember(x => x.IoService, opt => opt.MapFrom(src => src.IoService));

        CreateMap<Models.Results.Workload.Advice.IoQueuingAdvice, Entities.Results.Workload.Advice>()
            .ForMember(x => x.IoDelay, opt => opt.MapFrom(src => src.IoDelay));

        // The three VmWare CPU variants all land in the same CpuDelay column. Once stored, the
        // entity columns alone no longer show which variant produced the value.
        CreateMap<Models.Results.Workload.Advice.VmWareVmCpuQueuingAdvice, Entities.Results.Workload.Advice>()
            .ForMember(x => x.CpuDelay, opt => opt.MapFrom(src => src.CpuDelay));

        CreateMap<Models.Results.Workload.Advice.VmWareHostCpuQueuingAdvice, Entities.Results.Workload.Advice>()
            .ForMember(x => x.CpuDelay, opt => opt.MapFrom(src => src.CpuDelay));

        CreateMap<Models.Results.Workload.Advice.VmWareContentionAdvice, Entities.Results.Workload.Advice>()
            .ForMember(x => x.CpuDelay, opt => opt.MapFrom(src => src.CpuDelay));

        CreateMap<Models.Results.Workload.Advice.VmWareIoQueuingAdvice, Entities.Results.Workload.Advice>()
            .ForMember(x => x.IoDelay, opt => opt.MapFrom(src => src.IoDelay))
            .ForMember(x => x.Devices, opt => opt.MapFrom((src, dst, mbr, cxt) => cxt.Mapper.Map<List<Entities.Results.Workload.VmWareDevice>>(src.Devices)));

        // CapacityExceededAdvice is included from BaseAdvice, not WorkloadAdvice, so it has no
        // fraction or disk rules to inherit. It ignores every column except Devices, which it maps
        // directly.
        CreateMap<Models.Results.Workload.Advice.CapacityExceededAdvice, Entities.Results.Workload.Advice>()
            .ForMember(x => x.Id, opt => opt.Ignore())
            .ForMember(x => x.ResultId, opt => opt.Ignore())
            .ForMember(x => x.CpuFraction, opt => opt.Ignore())
            .ForMember(x => x.IoFraction, opt => opt.Ignore())
            .ForMember(x => x.CpuService, opt => opt.Ignore())
            .ForMember(x => x.IoService, opt => opt.Ignore())
            .ForMember(x => x.CpuDelay, opt => opt.Ignore())
            .ForMember(x => x.IoDelay, opt => opt.Ignore())
            .ForMember(x => x.Disks, opt => opt.Ignore())
            .ForMember(x => x.SerializedDevices, opt => opt.Ignore())
            .ForMember(x => x.Devices, opt => opt.MapFrom(src => src.Devices));

        // The AWS and Azure variants follow the same pattern as the plain queuing maps: one delay
        // column each, with fractions and disks inherited.
        CreateMap<Models.Results.Workload.Advice.AwsCpuQueuingAdvice, Entities.Results.Workload.Advice>()
            .ForMember(x => x.CpuDelay, opt => opt.MapFrom(src => src.CpuDelay));

        CreateMap<Models.Results.Workload.Advice.AwsIoBandwidthLimitAdvice, Entities.Results.Workload.Advice>()
            .ForMember(x => x.IoDelay, opt => opt.MapFrom(src => src.IoDelay));

        CreateMap<Models.Results.Workload.Advice.AzureCpuQueuingAdvice, Entities.Results.Workload.Advice>()
            .ForMember(x => x.CpuDelay, opt => opt.MapFrom(src => src.CpuDelay));

        CreateMap<Models.Results.Workload.Advice.AzureIoBandwidthLimitAdvice, Entities.Results.Workload.Advice>()
            .ForMember(x => x.IoDelay, opt => opt.MapFrom(src => src.IoDelay));

        // Only the two direct branches are listed here, and deeper subtypes are reached through
        // WorkloadAdvice's own Include list. For example, a BaseAdvice reference holding an
        // AzureIoBandwidthLimitAdvice takes IoDelay from its own rule, and CpuFraction, IoFraction
        // and Disks from the WorkloadAdvice map. Id and ResultId keep the new entity's defaults.
        CreateMap<Models.Results.Workload.Advice.BaseAdvice, Entities.Results.Workload.Advice>()
            .Include<Models.Results.Workload.Advice.WorkloadAdvice, Entities.Results.Workload.Advice>()
            .Include<Models.Results.Workload.Advice.CapacityExceededAdvice, Entities.Results.Workload.Advice>()
            .ForMember(x => x.Id, opt => opt.Ignore())
            .ForMember(x => x.ResultId, opt => opt.Ignore())
            .ForMember(x => x.CpuFraction, opt => opt.Ignore())
            .ForMember(x => x.IoFraction, opt => opt.Ignore())
            .ForMember(x => x.CpuService, opt => opt.Ignore())
            .ForMember(x => x.IoService, opt => opt.Ignore())
            .ForMember(x => x.CpuDelay, opt => opt.Ignore())
            .ForMember(x => x.IoDelay, opt => opt.Ignore())
            .ForMember(x => x.Disks, opt => opt.Ignore())
            .ForMember(x => x.Devices, opt => opt.Ignore())
            .ForMember(x => x.SerializedDevices, opt => opt.Ignore());

        // Each subtype advice that should get fractions and disks has to be listed here. A subtype
        // missing from this list is not matched through a base-typed reference and does not
        // inherit these rules.
        CreateMap<Models.Results.Workload.Advice.WorkloadAdvice, Entities.Results.Workload.Advice>()
            .Include<Models.Results.Workload.Advice.CpuServiceAdvice, Entities.Results.Workload.Advice>()
            .Include<Models.Results.Workload.Advice.CpuQueuingAdvice, Entities.Results.Workload.Advice>()
            .Include<Models.Results.Workload.Advice.IoServiceAdvice, Entities.Results.Workload.Advice>()
            .Include<Models.Results.Workload.Advice.IoQueuingAdvice, Entities.Results.Workload.Advice>()
            .Include<Models.Results.Workload.Advice.VmWareVmCpuQueuingAdvice, Entities.Results.Workload.Advice>()
            .Include<Models.Results.Workload.Advice.VmWareHostCpuQueuingAdvice, Entities.Results.Workload.Advice>()
            .Include<Models.Results.Workload.Advice.VmWareContentionAdvice, Entities.Results.Workload.Advice>()
            .Include<Models.Results.Workload.Advice.VmWareIoQueuingAdvice, Entities.Results.Workload.Advice>()
            .Include<Models.Results.Workload.Advice.AwsCpuQueuingAdvice, Entities.Results.Workload.Advice>()
            .Include<Models.Results.Workload.Advice.AwsIoBandwidthLimitAdvice, Entities.Results.Workload.Advice>()
            .Include<Models.Results.Workload.Advice.AzureCpuQueuingAdvice, Entities.Results.Workload.Advice>()
            .Include<Models.Results.Workload.Advice.AzureIoBandwidthLimitAdvice, Entities.Results.Workload.Advice>()
            .ForMember(x => x.Id, opt => opt.Ignore())
            .ForMember(x => x.ResultId, opt => opt.Ignore())
            .ForMember(x => x.CpuService, opt => opt.Ignore())
            .ForMember(x => x.IoService, opt => opt.Ignore())
            .ForMember(x => x.CpuDelay, opt => opt.Ignore())
            .ForMember(x => x.IoDelay, opt => opt.Ignore())
            .ForMember(x => x.CpuFraction, opt => opt.MapFrom(src => src.CpuFraction))
            .ForMember(x => x.IoFraction, opt => opt.MapFrom(src => src.IoFraction))
            .ForMember(x => x.Disks, opt => opt.MapFrom(src => src.Disks))
            .ForMember(x => x.SerializedDevices, opt => opt.Ignore());

        // No member rules apply in this direction. AdviceConverter builds the whole result,
        // including which BaseAdvice subtype is returned for a given entity.
        CreateMap<Entities.Results.Workload.Advice, Models.Results.Workload.Advice.BaseAdvice>()
            .ConvertUsing<AdviceConverter>();

    }
}
