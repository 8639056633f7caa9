/*
 * Converts plan events into prediction events for AutoMapper. The general converter looks up the
 * source's runtime type in a fixed table of destination types and passes the actual mapping back
 * to the injected mapper. The AddSystemEvent converter instead picks a cloud or physical
 * destination from the event's AddSystemType. Several plan types share one destination: both
 * growth events become GrowthEvent, and virtual-machine copy and removal become the system copy
 * and removal events.
 */
using AutoMapper;
using Extensions;
using Predictor.Extensions;
using Predictor.Models.Events;
using Predictor.Models.Plan;
using Predictor.Models.Plan.Events;
using System;
using System.Collections.Generic;
using PlanEvents = Predictor.Models.Plan.Events;
using PredictionEvents = Predictor.Models.Events;

namespace Predictor.Services.Solve.Mappers
{
    public class EventConverter : 
        ITypeConverter<IPlanEvent, IPredictionEvent>,
        ITypeConverter<PlanEvents.AddSystemEvent, PredictionEvents.AddSystemEvent>
    {
        private readonly IMapper _mapper;
        /// <summary>
        /// Keys are exact runtime types, so a subclass of a listed plan event has no entry and is
        /// rejected.
        /// </summary>
        private readonly IDictionary<Type, Type> _typeMap = new Dictionary<Type, Type>
        {
            { typeof(GrowthOverTimeEvent), typeof(GrowthEvent) },
            { typeof(ImmediateGrowthEvent), typeof(GrowthEvent) },

            { typeof(PlanEvents.ChangeControllerEvent), typeof(PredictionEvents.ChangeControllerEvent) },
            { typeof(PlanEvents.ChangeCpuEvent), typeof(PredictionEvents.ChangeCpuEvent) },
            { typeof(PlanEvents.ChangeDiskEvent), typeof(PredictionEvents.ChangeDiskEvent) },
            { typeof(PlanEvents.RemoveControllerEvent), typeof(PredictionEvents.RemoveControllerEvent) },
            { typeof(PlanEvents.RemoveDiskEvent), typeof(PredictionEvents.RemoveDiskEvent) },

            { typeof(PlanEvents.RemoveSystemEvent), typeof(PredictionEvents.RemoveSystemEvent) },
            { typeof(PlanEvents.RemoveWorkloadEvent), typeof(PredictionEvents.RemoveWorkloadEvent) },
            { typeof(PlanEvents.MoveWorkloadEvent), typeof(PredictionEvents.MoveWorkloadEvent) },
            { typeof(PlanEvents.SplitWorkloadEvent), typeof(PredictionEvents.SplitWorkloadEvent) },

            { typeof(PlanEvents.CopySystemEvent), typeof(PredictionEvents.CopySystemEvent) },
            { typeof(PlanEvents.AddSystemEvent), typeof(PredictionEvents.AddSystemEvent) },

            { typeof(CopyVirtualMachineEvent), typeof(PredictionEvents.CopySystemEvent) },
            { typeof(PlanEvents.AddVirtualMachineEvent), typeof(PredictionEvents.AddVirtualMachineEvent) },
            { typeof(PlanEvents.MoveVirtualMachineEvent), typeof(PredictionEvents.MoveVirtualMachineEvent) },
            { typeof(RemoveVirtualMachineEvent), typeof(PredictionEvents.RemoveSystemEvent) },
            { typeof(PlanEvents.ChangeVirtualMachineSettingsEvent), typeof(PredictionEvents.ChangeVirtualMachineSettingsEvent) }
        };

        public EventConverter(IMapper mapper)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
        }

        public IPredictionEvent Convert(IPlanEvent source, IPredictionEvent destination, ResolutionContext context)
        {
            if (source == null)
                return null;

            // The lookup uses source.GetType(), not the declared IPlanEvent type. For example, an
            // ImmediateGrowthEvent resolves to GrowthEvent.
            var type = _typeMap.GetValueOrDefault(source.GetType());

            if (type == null)
                throw new NotSupportedException($"Event type '{source.GetType().Name}' is not supported.");

            // Mapping with runtime types lets the mapper select the registered plan-to-prediction
            // map. The `as` cast yields null, rather than throwing, if the result does not
            // implement IPredictionEvent.
            return _mapper.Map(source, source.GetType(), type) as IPredictionEvent;
        }

        /// <summary>
        /// The destination argument is ignored, and the mapper builds a new event for every
        /// non-null source.
        /// </summary>
        public PredictionEvents.AddSystemEvent Convert(PlanEvents.AddSystemEvent source, PredictionEvents.AddSystemEvent destination, ResolutionContext context)
        {
            if (source == null)
                return null;
            
            // Only Cloud selects AddCloudSystemEvent, and every other AddSystemType value falls
            // through to AddPhysicalSystemEvent. Both calls pass context.Context() under the
            // "Context" item so the nested mapping can read it.
            if (source.AddSystemType == AddSystemEventType.Cloud)
                return _mapper.Map<AddCloudSystemEvent>(source, opts => opts.Items["Context"] = context.Context());
            
            return _mapper.Map<AddPhysicalSystemEvent>(source, opts => opts.Items["Context"] = context.Context());
        }
    }
}
