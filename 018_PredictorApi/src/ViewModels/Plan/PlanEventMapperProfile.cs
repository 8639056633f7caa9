/*
 * Registers the AutoMapper maps that turn API plan event view models into plan event models and
 * back. Maps between the two event interfaces are handed to PlanEventConverter in both directions.
 * Most concrete maps are matched by member name and made two-way with ReverseMap. The copy-system,
 * copy-VM, add-VM and add-system maps skip their generated-system members during member mapping.
 * They then fill those members in an AfterMap step: the multi-copy events go through
 * CreateSystems, which renames existing systems or adds new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Predictor.Api.ViewModels.Plan.Events;
using PlanEventSystem = Predictor.Models.Plan.PlanEventSystem;
using MoveWorkloadEvent = Predictor.Models.Plan.Events.MoveWorkloadEvent;
using MoveWorkloadEventViewModel = Predictor.Api.ViewModels.Plan.Events.MoveWorkloadEventViewModel;
using PlanSplitWorkload = Predictor.Models.Plan.Events.PlanSplitWorkload;
using PlanSplitWorkloadViewModel = Predictor.Api.ViewModels.Plan.Events.PlanSplitWorkloadViewModel;
using SplitWorkloadEvent = Predictor.Models.Plan.Events.SplitWorkloadEvent;
using SplitWorkloadEventViewModel = Predictor.Api.ViewModels.Plan.Events.SplitWorkloadEventViewModel;
using IPlanEvent = Predictor.Models.Plan.IPlanEvent;
using RemoveSystemEvent = Predictor.Models.Plan.Events.RemoveSystemEvent;
using RemoveControllerEvent = Predictor.Models.Plan.Events.RemoveControllerEvent;
using RemoveDiskEvent = Predictor.Models.Plan.Events.RemoveDiskEvent;
using AddVirtualMachineEvent = Predictor.Models.Plan.Events.AddVirtualMachineEvent;
using AddVirtualMachineEventViewModel = Predictor.Api.ViewModels.Plan.Events.AddVirtualMachineEventViewModel;
using ChangeVirtualMachineEventViewModel = Predictor.Api.ViewModels.Plan.Events.ChangeVirtualMachineSettingsEventViewModel;
using ChangeVirtualMachineEvent = Predictor.Models.Plan.Events.ChangeVirtualMachineSettingsEvent;
using MoveVirtualMachineEvent = Predictor.Models.Plan.Events.MoveVirtualMachineEvent;
using MoveVirtualMachineEventViewModel = Predictor.Api.ViewModels.Plan.Events.MoveVirtualMachineEventViewModel;
using RemoveVirtualMachineEvent = Predictor.Models.Plan.Events.RemoveVirtualMachineEvent;
using Predictor.Models.Plan;
using Predictor.Models.Plan.Events;

namespace Predictor.Api.ViewModels.Plan
{
    public class PlanEventMapperProfile : AutoMapper.Profile
    {
        public PlanEventMapperProfile()
        {
            // The whole conversion between the interface types is delegated to PlanEventConverter,
            // so AutoMapper does no member-by-member mapping for these two pairs.
            CreateMap<IPlanEventViewModel, IPlanEvent>()
                .ConvertUsing<PlanEventConverter>();

            CreateMap<IPlanEvent, IPlanEventViewModel>()
                .ConvertUsing<PlanEventConverter>();

            CreateMap<PlanEventViewModel, PlanEvent>();
            CreateMap<PlanEvent, PlanEventViewModel>();

            // ReverseMap adds the model-to-view-model direction with the same name-based member
            // matching.
            CreateMap<PlanEventSystemWorkloadViewModel, PlanEventSystemWorkload>().ReverseMap();
            CreateMap<GrowthOverTimeEventViewModel, GrowthOverTimeEvent>().ReverseMap();
            CreateMap<ImmediateGrowthEventViewModel, ImmediateGrowthEvent>().ReverseMap();
            CreateMap<ChangeCpuEventViewModel, ChangeCpuEvent>().ReverseMap();
            CreateMap<ChangeControllerEventViewModel, ChangeControllerEvent>().ReverseMap();
            CreateMap<ChangeDiskEventViewModel, ChangeDiskEvent>().ReverseMap();
            CreateMap<RemoveWorkloadsEventViewModel, RemoveWorkloadEvent>().ReverseMap();
            CreateMap<MoveWorkloadEventViewModel, MoveWorkloadEvent>().ReverseMap();
            CreateMap<PlanSplitWorkloadViewModel, PlanSplitWorkload>().ReverseMap();
            CreateMap<SplitWorkloadEventViewModel, SplitWorkloadEvent>().ReverseMap();
            CreateMap<RemoveSystemEventViewModel, RemoveSystemEvent>().ReverseMap();
            CreateMap<RemoveControllerEventViewModel, RemoveControllerEvent>().ReverseMap();
            CreateMap<RemoveDiskEventViewModel, RemoveDiskEvent>().ReverseMap();

            // NewSystems is ignored during member mapping so the AfterMap below alone decides it.
            // That AfterMap is attached before ReverseMap, so it belongs to the
            // view-model-to-model direction.
            CreateMap<CopySystemEventViewModel, CopySystemEvent>()
                .ForMember(x => x.NewSystems, opt => opt.Ignore())
                .AfterMap((src, dst, context) =>
                {
                    // Because the member was ignored, dst.NewSystems still holds what the
                    // destination had before mapping. Mapping onto an existing event therefore
                    // keeps those systems' Ids and only renames them.
                    dst.NewSystems = CreateSystems(dst.NamePrefix, dst.NumberOfCopies, dst.NewSystems);
                })
                .ReverseMap();

            // Same system rebuild as the copy-system map, driven by NamePrefix and NumberOfCopies.
            CreateMap<CopyVirtualMachineEventViewModel, CopyVirtualMachineEvent>()
                .ForMember(x => x.NewSystems, opt => opt.Ignore())
                .AfterMap((src, dst, context) =>
                {
                    dst.NewSystems = CreateSystems(dst.NamePrefix, dst.NumberOfCopies, dst.NewSystems);
                })
                .ReverseMap();

            // Same system rebuild again, so added VMs get numbered names and reuse earlier
            // entries.
            CreateMap<AddVirtualMachineEventViewModel, AddVirtualMachineEvent>()
                .ForMember(x => x.NewSystems, opt => opt.Ignore())
                .AfterMap((src, dst, context) =>
                {
                    dst.NewSystems = CreateSystems(dst.NamePrefix, dst.NumberOfCopies, dst.NewSystems);
                })
                .ReverseMap();

            CreateMap<ChangeVirtualMachineEventViewModel, ChangeVirtualMachineEvent>().ReverseMap();
            CreateMap<MoveVirtualMachineEventViewModel, MoveVirtualMachineEvent>().ReverseMap();
            CreateMap<RemoveVirtualMachineEventViewModel, RemoveVirtualMachineEvent>().ReverseMap();
            CreateMap<EventOrderViewModel, PlanEventOrder>().ReverseMap();

            CreateMap<AddSystemEventViewModel, AddSystemEvent>()
                .ForMember(x => x.NewSystem, opt => opt.Ignore())
                .AfterMap((src, dst, context) =>
                {
                    // If the destination already carried a system, its Id is kept and only the
                    // name follows SystemName; otherwise a system with a fresh GUID Id is created.
                    if (dst.NewSystem != null)
                    {
                        dst.NewSystem.Name = dst.SystemName;
                    }
                    else
                    {
                        dst.NewSystem = new PlanEventSystem {Id = Guid.NewGuid().ToString(), Name = dst.SystemName};
                    }
                })
                .ReverseMap();
        }

        /// <summary>
        /// Returns exactly copies systems named from prefix and reuses existing ones in sorted
        /// order. For example, prefix "web", copies 3 and two existing systems gives web1 and web2
        /// on the reused objects plus a new web3. A copies value of zero or less gives an empty
        /// list.
        /// </summary>
        private static IList<IPlanEventSystem> CreateSystems(string prefix, int copies, IEnumerable<IPlanEventSystem> existing)
        {
            // The sort is by name length and then by name, so "db2" comes before "db10" and
            // reused systems keep the numbers they had before.
            var existingSystems = existing.OrderBy(x => x.Name?.Length ?? 0).ThenBy(x => x.Name).ToList();

            var systems = new List<IPlanEventSystem>();
            for (var i = 0; i < copies; i++)
            {
                // A single copy takes the bare prefix; otherwise numbering starts at 1, so copies
                // 2 gives "web1" and "web2".
                var name = copies == 1 ? prefix : (prefix + (i + 1));

                // Reused systems are renamed in place, so the caller's objects change too and keep
                // their Ids.
                if (i < existingSystems.Count)
                {
                    var system = existingSystems[i];
                    system.Name = name;
                    systems.Add(system);
                }
                else
                {
                    systems.Add(new PlanEventSystem
                    {
                        Id = Guid.NewGuid().ToString(),
                        Name = name
                    });
                }
            }

            // Existing systems beyond copies are not added, so lowering NumberOfCopies drops the
            // highest-sorted ones.
            return systems;
        }
    }
}
