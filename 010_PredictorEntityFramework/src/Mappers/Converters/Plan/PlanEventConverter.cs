/*
 * Converts plan events between entity and model forms in both directions. It looks up the source's
 * runtime type in a fixed table of paired concrete event classes and has the injected mapper map
 * to the paired type. The table is written once from entity to model and inverted in the
 * constructor, so both directions use the same pairs. An event whose exact type is not in the
 * table falls back to the base PlanEvent class of the other side. The destination argument is
 * never used, so each call yields a new object from the mapper.
 */
using AutoMapper;
using Predictor.EntityFramework.Entities.Plan.Events;
using Predictor.Models.Plan.Events;

namespace Predictor.EntityFramework.Mappers.Converters.Plan
{
    public class PlanEventConverter : ITypeConverter<EntityFramework.Entities.Plan.IPlanEvent, Models.Plan.IPlanEvent>, ITypeConverter<Models.Plan.IPlanEvent, EntityFramework.Entities.Plan.IPlanEvent>
    {
        private readonly IMapper _mapper;
        /// <summary>
        /// Keys are entity event types and values are model event types. Each of the 18 pairs is
        /// one-to-one, which the inversion in the constructor relies on; RemoveWorkloadsEvent, for
        /// example, pairs with RemoveWorkloadEvent.
        /// </summary>
        private readonly Dictionary<Type, Type> _toModelMap = new()
        {
            { typeof(EntityFramework.Entities.Plan.Events.GrowthOverTimeEvent), typeof(Models.Plan.Events.GrowthOverTimeEvent) },
            { typeof(EntityFramework.Entities.Plan.Events.ImmediateGrowthEvent), typeof(Models.Plan.Events.ImmediateGrowthEvent) },
            { typeof(EntityFramework.Entities.Plan.Events.ChangeCpuEvent), typeof(Models.Plan.Events.ChangeCpuEvent) },
            { typeof(EntityFramework.Entities.Plan.Events.ChangeControllerEvent), typeof(Models.Plan.Events.ChangeControllerEvent) },
            { typeof(EntityFramework.Entities.Plan.Events.ChangeDiskEvent), typeof(Models.Plan.Events.ChangeDiskEvent) },
            { typeof(EntityFramework.Entities.Plan.Events.RemoveWorkloadsEvent), typeof(Models.Plan.Events.RemoveWorkloadEvent) },
            { typeof(EntityFramework.Entities.Plan.Events.MoveWorkloadEvent), typeof(Models.Plan.Events.MoveWorkloadEvent) },
            { typeof(EntityFramework.Entities.Plan.Events.SplitWorkloadEvent), typeof(Models.Plan.Events.SplitWorkloadEvent) },
            { typeof(EntityFramework.Entities.Plan.Events.RemoveSystemEvent), typeof(Models.Plan.Events.RemoveSystemEvent) },
            { typeof(EntityFramework.Entities.Plan.Events.RemoveControllerEvent), typeof(Models.Plan.Events.RemoveControllerEvent) },
            { typeof(EntityFramework.Entities.Plan.Events.RemoveDiskEvent), typeof(Models.Plan.Events.RemoveDiskEvent) },
            { typeof(EntityFramework.Entities.Plan.Events.CopySystemEvent), typeof(Models.Plan.Events.CopySystemEvent) },
            { typeof(EntityFramework.Entities.Plan.Events.AddSystemEvent), typeof(Models.Plan.Events.AddSystemEvent) },
            { typeof(EntityFramework.Entities.Plan.Events.CopyVirtualMachineEvent), typeof(Models.Plan.Events.CopyVirtualMachineEvent) },
            { typeof(EntityFramework.Entities.Plan.Events.AddVirtualMachineEvent), typeof(Models.Plan.Events.AddVirtualMachineEvent) },
            { typeof(EntityFramework.Entities.Plan.Events.ChangeVirtualMachineSettingsEvent), typeof(Models.Plan.Events.ChangeVirtualMachineSettingsEvent) },
            { typeof(EntityFramework.Entities.Plan.Events.MoveVirtualMachineEvent), typeof(Models.Plan.Events.MoveVirtualMachineEvent) },
            { typeof(EntityFramework.Entities.Plan.Events.RemoveVirtualMachineEvent), typeof(Models.Plan.Events.RemoveVirtualMachineEvent) }
        };
        private readonly Dictionary<Type, Type> _toEntityMap;

        public PlanEventConverter(IMapper mapper)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));

            // ToDictionary throws ArgumentException on a repeated key. Listing a second entity
            // type against a model type that is already paired would therefore make construction
            // fail.
            _toEntityMap = _toModelMap.ToDictionary(x => x.Value, x => x.Key);
        }

        public Models.Plan.IPlanEvent Convert(EntityFramework.Entities.Plan.IPlanEvent source, Models.Plan.IPlanEvent destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            // The lookup matches the exact runtime type, not base classes. A subclass of a listed
            // event finds no entry, so GetValueOrDefault yields null and the fallback branch runs.
            var destinationType = _toModelMap.GetValueOrDefault(source.GetType());

            return destinationType != null
                ? (Models.Plan.IPlanEvent)_mapper.Map(source, source.GetType(), destinationType)
                : _mapper.Map<Models.Plan.Events.PlanEvent>(source);
        }

        public EntityFramework.Entities.Plan.IPlanEvent Convert(Models.Plan.IPlanEvent source, EntityFramework.Entities.Plan.IPlanEvent destination, ResolutionContext context)
        {
            if (source == null)
            {
                return null;
            }

            // Same exact-type lookup against the inverted table, so the type found here is an
            // entity event class.
            var destinationType = _toEntityMap.GetValueOrDefault(((object)source).GetType());

            return destinationType != null
                ? (EntityFramework.Entities.Plan.IPlanEvent)_mapper.Map(source, source.GetType(), destinationType)
                : _mapper.Map<EntityFramework.Entities.Plan.Events.PlanEvent>(source);
        }
    }
}
