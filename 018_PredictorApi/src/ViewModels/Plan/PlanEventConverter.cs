/*
 * Converts plan events between view-model and model forms in both directions for AutoMapper. A
 * fixed table pairs each concrete view-model event type with its model type, and the constructor
 * inverts it for the reverse direction. Each Convert looks up the source's runtime type and maps
 * with that concrete pair. Types not in the table fall back to the base PlanEvent or
 * PlanEventViewModel mapping.
 */
using AutoMapper;
using AutoMapper.Execution;
using Predictor.Api.ViewModels.Plan.Events;
using Predictor.Models.Plan;
using System;
using System.Collections.Generic;
using System.Linq;
using Predictor.Models.Plan.Events;

namespace Predictor.Api.ViewModels.Plan
{
    public class PlanEventConverter :
        ITypeConverter<IPlanEventViewModel, IPlanEvent>,
        ITypeConverter<IPlanEvent, IPlanEventViewModel>
    {
        /// <summary>
        /// Keys are matched by exact runtime type, so a subclass of a listed view model is not
        /// found and takes the fallback path.
        /// </summary>
        private readonly Dictionary<Type, Type> _toModelMap = new Dictionary<Type, Type>
        {
            { typeof(GrowthOverTimeEventViewModel),                typeof(GrowthOverTimeEvent) },
            { typeof(ImmediateGrowthEventViewModel),               typeof(ImmediateGrowthEvent) },
            { typeof(ChangeCpuEventViewModel),                     typeof(ChangeCpuEvent) },
            { typeof(ChangeControllerEventViewModel),              typeof(ChangeControllerEvent) },
            { typeof(ChangeDiskEventViewModel),                    typeof(ChangeDiskEvent) },
            { typeof(RemoveWorkloadsEventViewModel),               typeof(RemoveWorkloadEvent) },
            { typeof(RemoveSystemEventViewModel),                  typeof(RemoveSystemEvent) },
            { typeof(RemoveControllerEventViewModel),              typeof(RemoveControllerEvent) },
            { typeof(RemoveDiskEventViewModel),                    typeof(RemoveDiskEvent) },
            { typeof(CopySystemEventViewModel),                    typeof(CopySystemEvent) },
            { typeof(MoveWorkloadEventViewModel),                  typeof(MoveWorkloadEvent) },
            { typeof(SplitWorkloadEventViewModel),                 typeof(SplitWorkloadEvent) },
            { typeof(CopyVirtualMachineEventViewModel),            typeof(CopyVirtualMachineEvent) },
            { typeof(AddVirtualMachineEventViewModel),             typeof(AddVirtualMachineEvent) },
            { typeof(MoveVirtualMachineEventViewModel),            typeof(MoveVirtualMachineEvent) },
            { typeof(RemoveVirtualMachineEventViewModel),          typeof(RemoveVirtualMachineEvent) },
            { typeof(ChangeVirtualMachineSettingsEventViewModel),  typeof(ChangeVirtualMachineSettingsEvent) },
            { typeof(AddSystemEventViewModel),                     typeof(AddSystemEvent) },
        };

        private readonly Dictionary<Type, Type> _toViewModelMap;

        private readonly IMapper _mapper;

        public PlanEventConverter(IMapper mapper)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            // ToDictionary throws on a duplicate key, so each model type may appear only once in
            // the table above or construction fails.
            _toViewModelMap = _toModelMap.ToDictionary(x => x.Value, x => x.Key);
        }

        /// <summary>
        /// The destination argument is not used: a newly mapped event is returned, and null input
        /// gives null.
        /// </summary>
        public IPlanEvent Convert(IPlanEventViewModel source, IPlanEvent destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            // GetValueOrDefault yields null for unlisted types, and the property pattern matches
            // only a non-null type.
            if (_toModelMap.GetValueOrDefault(source.GetType()) is { } dstType)
            {
                return (IPlanEvent)_mapper.Map(source, source.GetType(), dstType);
            }
            else
            {
                return _mapper.Map<PlanEvent>(source);
            }
        }

        public IPlanEventViewModel Convert(IPlanEvent source, IPlanEventViewModel destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            // The reverse lookup mirrors the forward one, e.g. a CopySystemEvent yields a
            // CopySystemEventViewModel.
            if (_toViewModelMap.GetValueOrDefault(source.GetType()) is { } dstType)
            {
                return (IPlanEventViewModel)_mapper.Map(source, source.GetType(), dstType);
            }
            else
            {
                // Unlisted model types come back as the base PlanEventViewModel.
                return _mapper.Map<PlanEventViewModel>(source);
            }
        }
    }
}
