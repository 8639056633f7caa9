/*
 * AutoMapper profile for plan systems and their workloads. It builds prediction model systems with
 * filtered workload attributes, workload sets and solve context systems, and it parses free-text
 * environment and type strings into enums.
 */
using AutoMapper;
using Extensions;
using Predictor.Models;
using Predictor.Models.Plan;
using System;
using System.Linq;
using Shared.Models;

namespace Predictor.Services.Solve.Mappers
{
    public class PredictionModelSystemMapperProfile
        : Profile
    {
        public PredictionModelSystemMapperProfile()
        {
            // Each Type comes from the Environment string through GetWorkloadAttributeType, so
            // text that does not parse becomes Process.
            CreateMap<PlanWorkload, WorkloadAttribute>()
                .ForMember(x => x.Users, opt => opt.MapFrom(src => src.UserCount))
                .ForMember(x => x.Type, opt => opt.MapFrom(src => GetWorkloadAttributeType(src.Environment)));

            CreateMap<PlanSystem, PredictionModelSystem>()
                .ForMember(x => x.StartTime, opt => opt.MapFrom(src => src.StartTime.ToDateTimeOffset()) )
                .ForMember(x => x.EndTime, opt => opt.MapFrom(src => src.EndTime.ToDateTimeOffset()) )
                .ForMember(x => x.ModelInput, opt => opt.Ignore())
                .ForMember(x => x.WorkloadAttributes, opt => opt.MapFrom((src, dst) =>
                {
                    // A workload is kept only if at least one of environment, concurrency limit,
                    // transaction rate or user count is set.
                    var workloads = src.Workloads.Where(w =>
                        w.Environment != null ||
                        w.ConcurrencyLimit != null ||
                        w.TransactionRate != null ||
                        w.UserCount != null).ToList();

                    // If no workload is kept, the member becomes null instead of an empty list.
                    return !workloads.Any() ? null : workloads;
                }))
                .ForMember(x => x.CapacityPlansSupported, opt => opt.Ignore())
                .ForMember(x => x.PerformanceMonitorSupported, opt => opt.Ignore())
                .ForMember(x => x.SecondaryId, opt => opt.Ignore())
                .ForMember(x => x.VirtualTypes, opt => opt.Ignore())
                .ForMember(x => x.Created, opt => opt.Ignore())
                .ForMember(x => x.LastModified, opt => opt.Ignore());

            CreateMap<PlanWorkload, Workload>();
            // Builds a workload set named from the system's WorkloadSet string that holds every
            // workload, mapped through the PlanWorkload to Workload map, with none filtered out.
            CreateMap<PlanSystem, WorkloadSet>()
                .ForMember(x => x.Name, opt => opt.MapFrom(src => src.WorkloadSet))
                .ForMember(x => x.Workloads, opt => opt.MapFrom(src => src.Workloads));

            // WorkloadSet is built from the whole PlanSystem by the map above, and Hosts is left
            // for the caller to fill.
            CreateMap<PlanSystem, SolveModelContextPlanSystem>()
                .ForMember(x => x.Type, opt => opt.MapFrom(src => GetSystemType(src.Type)))
                .ForMember(x => x.WorkloadSet, opt => opt.MapFrom(src => src))
                .ForMember(x => x.Hosts, opt => opt.Ignore());

            // A base system has no workloads here, so WorkloadSet stays unset along with Hosts.
            CreateMap<PlanBaseSystem, SolveModelContextPlanSystem>()
                .ForMember(x => x.Type, opt => opt.MapFrom(src => GetSystemType(src.Type)))
                .ForMember(x => x.WorkloadSet, opt => opt.Ignore())
                .ForMember(x => x.Hosts, opt => opt.Ignore());
        }

        /// <summary>
        /// The parse ignores case and falls back to Process for null or unknown text. Enum.TryParse
        /// also accepts numeric strings, so "3" succeeds even if 3 is not a defined member.
        /// </summary>
        WorkloadAttributeType GetWorkloadAttributeType(string attributeType)
        {
            if (Enum.TryParse(attributeType, true, out WorkloadAttributeType resultType))
            {
                return resultType;
            }
            return WorkloadAttributeType.Process;
        }

        /// <summary>
        /// Unparseable or null text gives default(SystemType), the zero value. The case-insensitive
        /// match and numeric-string behaviour are the same as in the attribute parse.
        /// </summary>
        SystemType GetSystemType(string systemType)
        {
            if (Enum.TryParse(systemType, true, out SystemType resultType))
            {
                return resultType;
            }
            return default(SystemType);
        }
    }
}
