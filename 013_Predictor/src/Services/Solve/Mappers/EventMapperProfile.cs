/*
 * Translates the events of a plan into the prediction engine's event objects, as an AutoMapper
 * profile. Plan system descriptors, including hosts with virtual machines and bare id strings,
 * become prediction systems. Each plan event is dispatched by its runtime type to its own map.
 * Several members are read from the object that ctx.Context() returns, which supplies
 * CurrentEvent, CurrentStep and Plan. Callers must therefore fill that context before each event
 * is mapped. Host links, system types and platforms are set in AfterMap steps, once the ordinary
 * member mapping has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Predictor.Extensions;
using Predictor.Models.Events;
using Predictor.Models.Hardware;
using Predictor.Models.Plan;
using Shared.Extensions;
using Shared.Models;
using PlanEvents = Predictor.Models.Plan.Events;

namespace Predictor.Services.Solve.Mappers
{
    public class EventMapperProfile : Profile
    {
        public EventMapperProfile()
        {
            // Type is parsed case-insensitively and falls back to Unknown. Host is ignored here
            // because it is only set by the host-system and move-virtual-machine maps, through
            // their AfterMap steps.
            CreateMap<IPlanEventSystem, PredictionEventSystem>()
               .ForMember(x => x.Type, opt => opt.MapFrom(src => GetSystemType(src.Type)))
               .ForMember(x => x.Host, opt => opt.Ignore())
               .ConstructUsing(s => new PredictionEventSystem());

            CreateMap<PlanEventSystem, PredictionEventSystem>()
               .ForMember(x => x.Type, opt => opt.MapFrom(src => GetSystemType(src.Type)))
               .ForMember(x => x.Host, opt => opt.Ignore())
               .ConstructUsing(s => new PredictionEventSystem());

            // AfterMap runs after Id and VirtualMachines are filled, so each mapped virtual
            // machine can be pointed back at its host's Id. A null VirtualMachines list is skipped
            // rather than iterated.
            CreateMap<PlanEventHostSystem, PredictionEventHostSystem>()
               .ForMember(x => x.Type, opt => opt.MapFrom(src => GetSystemType(src.Type)))
               .ForMember(x => x.Host, opt => opt.Ignore())
               .ForMember(x => x.VirtualMachines, opt => opt.MapFrom(src => src.VirtualMachines))
               .ConstructUsing(s => new PredictionEventHostSystem())
               .AfterMap((src, dst, ctx) =>
                {
                    if (dst.VirtualMachines is not null)
                    {
                        foreach (var virtualMachine in dst.VirtualMachines)
                        {
                            virtualMachine.Host = dst.Id;
                        }
                    }
                });

            // Lets a bare id string stand for a system. Only Id is set, and every other member
            // stays at its default.
            CreateMap<string, PredictionEventSystem>()
               .ForMember(x => x.Id, opt => opt.MapFrom(src => src))
               .ForMember(x => x.Name, opt => opt.Ignore())
               .ForMember(x => x.Type, opt => opt.Ignore())
               .ForMember(x => x.Platform, opt => opt.Ignore())
               .ForMember(x => x.Host, opt => opt.Ignore())
               .ConstructUsing(s => new PredictionEventSystem());

            CreateMap<PlanEvents.PlanEventSystemWorkload, PredictionEventSystemWorkload>()
               .ForMember(x => x.System, opt => opt.MapFrom(src => src.System))
               .ForMember(x => x.Workload, opt => opt.MapFrom(src => src.Name));

            // The Include calls register each concrete plan event with its prediction type, so
            // mapping an IPlanEvent picks the map that matches its runtime type. The Order rule
            // declared here also applies to every included map, so each event takes the context's
            // CurrentEvent as its order.
            CreateMap<IPlanEvent, IPredictionEvent>()
               .Include<PlanEvents.ImmediateGrowthEvent, GrowthEvent>()
               .Include<PlanEvents.GrowthOverTimeEvent, GrowthEvent>()
               .Include<PlanEvents.ChangeControllerEvent, ChangeControllerEvent>()
               .Include<PlanEvents.ChangeCpuEvent, ChangeCpuEvent>()
               .Include<PlanEvents.ChangeDiskEvent, ChangeDiskEvent>()
               .Include<PlanEvents.RemoveControllerEvent, RemoveControllerEvent>()
               .Include<PlanEvents.RemoveDiskEvent, RemoveDiskEvent>()
               .Include<PlanEvents.RemoveSystemEvent, RemoveSystemEvent>()
               .Include<PlanEvents.RemoveWorkloadEvent, RemoveWorkloadEvent>()
               .Include<PlanEvents.MoveWorkloadEvent, MoveWorkloadEvent>()
               .Include<PlanEvents.SplitWorkloadEvent, SplitWorkloadEvent>()
               .Include<PlanEvents.CopySystemEvent, CopySystemEvent>()
               .Include<PlanEvents.AddSystemEvent, AddSystemEvent>()
               .Include<PlanEvents.AddSystemEvent, AddPhysicalSystemEvent>()
               .Include<PlanEvents.AddSystemEvent, AddCloudSystemEvent>()
               .Include<PlanEvents.CopyVirtualMachineEvent, CopySystemEvent>()
               .Include<PlanEvents.AddVirtualMachineEvent, AddVirtualMachineEvent>()
               .Include<PlanEvents.MoveVirtualMachineEvent, MoveVirtualMachineEvent>()
               .Include<PlanEvents.ChangeVirtualMachineSettingsEvent, ChangeVirtualMachineSettingsEvent>()
               .Include<PlanEvents.RemoveVirtualMachineEvent, RemoveSystemEvent>()
               .ForMember(x => x.Order, opt => { opt.MapFrom((src, dst, mbr, ctx) => ctx.Context().CurrentEvent); });

            // Growth is copied unchanged and TemporaryGrowth decides whether the growth is removed
            // after the step. The growth is based on the step before the current one; for example,
            // CurrentStep 4 gives BaseGrowthOnStep 3. Systems, virtual machines and workloads come
            // from the resolvers, and SerializedVirtualMachines is left unset.
            CreateMap<PlanEvents.ImmediateGrowthEvent, GrowthEvent>()
               .ForMember(x => x.Systems, opt => opt.MapFrom<EventSystemResolver>())
               .ForMember(x => x.VirtualMachines, opt => opt.MapFrom<EventVirtualMachinesResolver>())
               .ForMember(x => x.SerializedVirtualMachines, opt => { opt.Ignore(); })
               .ForMember(x => x.Workloads, opt => opt.MapFrom<EventWorkloadResolver>())
               .ForMember(x => x.GrowthRate, opt => opt.MapFrom(src => src.Growth))
               .ForMember(x => x.RemoveGrowthAfterStep, opt => opt.MapFrom(src => src.TemporaryGrowth))
               .ForMember(x => x.BaseGrowthOnStep, opt => { opt.MapFrom((src, dst, mbr, ctx) => ctx.Context().CurrentStep - 1); });

            // The rate is converted per step by GetGrowthRate using the plan's step type, and this
            // growth is never temporary. Any growth type other than "perstepsimple" (compared
            // case-insensitively) is based on the previous step. "perstepsimple" is always based
            // on step 0.
            CreateMap<PlanEvents.GrowthOverTimeEvent, GrowthEvent>()
               .ForMember(x => x.Systems, opt => opt.MapFrom<EventSystemResolver>())
               .ForMember(x => x.VirtualMachines, opt => opt.MapFrom<EventVirtualMachinesResolver>())
               .ForMember(x => x.SerializedVirtualMachines, opt => { opt.Ignore(); })
               .ForMember(x => x.Workloads, opt => opt.MapFrom<EventWorkloadResolver>())
               .ForMember(x => x.GrowthRate, opt => opt.MapFrom((src, dst, mbr, ctx) => GetGrowthRate(ctx.Context().Plan.Steps.Type, src.GrowthType, src.Growth)))
               .ForMember(x => x.RemoveGrowthAfterStep, opt => opt.MapFrom(src => false))
               .ForMember(x => x.BaseGrowthOnStep, opt => { opt.MapFrom((src, dst, mbr, ctx) => !src.GrowthType.Equals("perstepsimple", StringComparison.OrdinalIgnoreCase) ? ctx.Context().CurrentStep - 1 : 0); });

            // A null controller id stays null. Otherwise it is wrapped in a ControllerDefinition
            // that carries only the Id, cast to long.
            CreateMap<PlanEvents.ChangeControllerEvent, ChangeControllerEvent>()
               .ForMember(x => x.Controller, opt => opt.MapFrom(src => src.Controller == null ? null : new ControllerDefinition
                {
                    Id = (long) src.Controller.GetValueOrDefault()
                }));

            // CpuId is used without a null check, so a CpuDefinition is always created.
            CreateMap<PlanEvents.ChangeCpuEvent, ChangeCpuEvent>()
               .ForMember(x => x.Cpu, opt => opt.MapFrom(src => new CpuDefinition
                {
                    Id = (long) src.CpuId
                }));

            CreateMap<PlanEvents.ChangeDiskEvent, ChangeDiskEvent>()
               .ForMember(x => x.Disk, opt => opt.MapFrom(src => src.Disk == null ? null : new DiskDefinition
                {
                    Id = (long) src.Disk.GetValueOrDefault()
                }));

            // These maps copy members by matching names.
            CreateMap<PlanEvents.RemoveControllerEvent, RemoveControllerEvent>();
            CreateMap<PlanEvents.RemoveDiskEvent, RemoveDiskEvent>();
            CreateMap<PlanEvents.RemoveSystemEvent, RemoveSystemEvent>();
            // Removing a virtual machine maps to the same RemoveSystemEvent as removing a system.
            CreateMap<PlanEvents.RemoveVirtualMachineEvent, RemoveSystemEvent>();
            CreateMap<PlanEvents.RemoveWorkloadEvent, RemoveWorkloadEvent>();

            CreateMap<PlanEvents.MoveWorkloadEvent, MoveWorkloadEvent>();

            CreateMap<PlanEvents.SplitWorkloadEvent, SplitWorkloadEvent>();
            CreateMap<PlanEvents.PlanSplitWorkload, SplitWorkload>();

            // The runtime type of each new system is checked so that host systems go through the
            // host map. That map keeps their virtual machines and sets each one's Host. All other
            // systems use the plain system map.
            CreateMap<PlanEvents.CopySystemEvent, CopySystemEvent>()
               .ForMember(x => x.Systems, opt => opt.MapFrom((src, dst, mbr, cxt) =>
                {
                    var systems = new List<PredictionEventSystem>();
                    foreach (IPlanEventSystem system in src.NewSystems)
                    {
                        if (system is PlanEventHostSystem hostSystem)
                            systems.Add(cxt.Mapper.Map<PredictionEventHostSystem>(hostSystem));
                        else
                            systems.Add(cxt.Mapper.Map<PredictionEventSystem>(system));
                    }

                    return systems;
                }));

            // ConvertUsing hands the whole conversion to EventConverter, so no member rules from
            // this profile apply to this pair.
            CreateMap<PlanEvents.AddSystemEvent, AddSystemEvent>()
               .ConvertUsing<EventConverter>();

            // Disk, Instance, Controller and Cpu ids are handled alike: null stays null and a
            // value is wrapped in a definition holding only the Id. Here the single instance id
            // becomes a one-element list.
            CreateMap<PlanEvents.AddSystemEvent, AddCloudSystemEvent>()
               .ForMember(x => x.Disk, opt => opt.MapFrom(src => src.Disk == null ? null : new DiskDefinition
                {
                    Id = (long) src.Disk.GetValueOrDefault()
                }))
               .ForMember(x => x.Instances, opt => opt.MapFrom(src => src.Instance == null ? null : new List<InstanceDefinition>
                {
                    new()
                    {
                        Id = (long) src.Instance.GetValueOrDefault()
                    }
                }))
               .ForMember(x => x.Platform, opt => opt.MapFrom(src => GetPlatformType(src.Platform)))
               .ForMember(x => x.System, opt => opt.MapFrom(src => src.NewSystem))
               .AfterMap((src, dst) =>
                {
                    if (dst.System is not null)
                    {
                        dst.System.Type = SystemType.Cloud;
                        dst.System.Platform = dst.Platform.ToString();
                    }
                });

            // Mirrors the cloud map, but also maps Controller and Cpu and has no instances.
            CreateMap<PlanEvents.AddSystemEvent, AddPhysicalSystemEvent>()
               .ForMember(x => x.Disk, opt => opt.MapFrom(src => src.Disk == null ? null : new DiskDefinition
                {
                    Id = (long) src.Disk.GetValueOrDefault()
                }))
               .ForMember(x => x.Controller, opt => opt.MapFrom(src => src.Controller == null ? null : new ControllerDefinition
                {
                    Id = (long) src.Controller.GetValueOrDefault()
                }))
               .ForMember(x => x.Cpu, opt => opt.MapFrom(src => src.Cpu == null ? null : new CpuDefinition
                {
                    Id = (long) src.Cpu.GetValueOrDefault()
                }))
               .ForMember(x => x.Platform, opt => opt.MapFrom(src => GetPlatformType(src.Platform)))
               .ForMember(x => x.System, opt => opt.MapFrom(src => src.NewSystem))
               .AfterMap((src, dst) =>
                {
                    if (dst.System is not null)
                    {
                        dst.System.Type = SystemType.Physical;
                        dst.System.Platform = dst.Platform.ToString();
                    }
                });

            // A virtual machine copy reuses CopySystemEvent, with the copied machine as System and
            // the new machines as Systems.
            CreateMap<PlanEvents.CopyVirtualMachineEvent, CopySystemEvent>()
               .ForMember(x => x.System, opt => opt.MapFrom(src => src.VirtualMachine))
               .ForMember(x => x.Systems, opt => opt.MapFrom(src => src.NewSystems));

            // The host becomes the event's System and the new systems become its virtual machines.
            CreateMap<PlanEvents.AddVirtualMachineEvent, AddVirtualMachineEvent>()
               .ForMember(x => x.System, opt => opt.MapFrom(src => src.Host))
               .ForMember(x => x.VirtualMachines, opt => opt.MapFrom(src => src.NewSystems));

            CreateMap<PlanEvents.ChangeVirtualMachineSettingsEvent, ChangeVirtualMachineSettingsEvent>();
            CreateMap<PlanEvents.MoveVirtualMachineEvent, MoveVirtualMachineEvent>()
               .AfterMap((src, dst) =>
                {
                    foreach (PredictionEventSystem system in dst.Systems)
                    {
                        system.Host = src.Host;
                    }
                });
        }

        /// <summary>
        /// Only the "annualized" growth type (compared case-insensitively) with monthly or
        /// quarterly steps is converted. It becomes the compound per-step rate 100 * ((1 +
        /// r/100)^(1/n) - 1). For example, an annual rate of 12.68 with months gives about 1.0, and
        /// an annual rate of 10 with quarters gives about 2.41. Every other combination returns the
        /// rate unchanged. The power is taken in double, so the result is rounded by that
        /// conversion.
        /// </summary>
        private static decimal GetGrowthRate(StepType stepType, string growthType, decimal growthRate)
        {
            if (growthType.Equals("annualized", StringComparison.OrdinalIgnoreCase))
                switch (stepType)
                {
                    case StepType.Month:
                        return Convert.ToDecimal(100 * (Math.Pow((double) (growthRate / 100 + 1), 1.0 / 12) - 1));
                    case StepType.Quarter:
                        return Convert.ToDecimal(100 * (Math.Pow((double) (growthRate / 100 + 1), 1.0 / 4) - 1));
                }

            return growthRate;
        }

        /// <summary>
        /// Parsing ignores case. A null or unmatched string gives SystemType.Unknown. Enum.TryParse
        /// also accepts numeric strings.
        /// </summary>
        private SystemType GetSystemType(string systemType)
        {
            return Enum.TryParse(systemType, true, out SystemType type) ? type : SystemType.Unknown;
        }

        /// <summary>
        /// A null or unmatched string gives PlatformType.All instead of failing the mapping.
        /// </summary>
        private PlatformType GetPlatformType(string platformType)
        {
            return Enum.TryParse(platformType, true, out PlatformType type) ? type : PlatformType.All;
        }
    }
}
