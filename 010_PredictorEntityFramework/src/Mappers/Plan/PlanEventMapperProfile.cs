/*
 * Registers AutoMapper maps between plan event models and their Entity Framework entities, in both
 * directions. Values typed as the event interface go through PlanEventConverter either way. Each
 * concrete event class and its helper types get a convention map plus ReverseMap, so members are
 * matched by name.
 */
using AutoMapper;
using Predictor.EntityFramework.Entities.Plan;
using Predictor.EntityFramework.Entities.Plan.Events;
using Predictor.EntityFramework.Mappers.Converters.Plan;
using Predictor.Models.Plan;
using Predictor.Models.Plan.Events;
using IPlanEvent = Predictor.EntityFramework.Entities.Plan.IPlanEvent;

namespace Predictor.EntityFramework.Mappers.Plan;

public class PlanEventMapperProfile: Profile
{
    public PlanEventMapperProfile()
    {
        CreateMap<Models.Plan.Events.PlanEventOrder, Entities.Plan.Events.PlanEventOrder>()
            .ReverseMap();
        
        // A value mapped as the model interface is handled entirely by PlanEventConverter, so no
        // member-by-member configuration applies to this pair.
        CreateMap<Models.Plan.IPlanEvent, IPlanEvent>()
            .ConvertUsing<PlanEventConverter>();
            
        // The entity-to-model direction is registered on its own instead of through ReverseMap,
        // and it uses the same converter type, so that class serves both directions.
        CreateMap<IPlanEvent, Models.Plan.IPlanEvent>()
            .ConvertUsing<PlanEventConverter>();

        // The concrete classes from here on rely only on name matching. A member added to a model
        // without a same-named entity member, or the other way round, is not mapped.
        CreateMap<Models.Plan.Events.PlanEvent, Entities.Plan.Events.PlanEvent>()
            .ReverseMap();

        CreateMap<Models.Plan.Events.GrowthOverTimeEvent, Entities.Plan.Events.GrowthOverTimeEvent>()
            .ReverseMap();

        CreateMap<Models.Plan.Events.ImmediateGrowthEvent, Entities.Plan.Events.ImmediateGrowthEvent>()
            .ReverseMap();

        // The model RemoveWorkloadEvent is paired with the entity RemoveWorkloadsEvent. Because
        // the names differ, renaming either one means changing this line.
        CreateMap<Models.Plan.Events.RemoveWorkloadEvent, Entities.Plan.Events.RemoveWorkloadsEvent>()
            .ReverseMap();
            
        CreateMap<Models.Plan.Events.MoveWorkloadEvent, Entities.Plan.Events.MoveWorkloadEvent>()
            .ReverseMap();
            
        // PlanEventSystemWorkload and PlanSplitWorkload get their own maps so that event members
        // of those types can be mapped as nested objects.
        CreateMap<Models.Plan.Events.PlanEventSystemWorkload, Entities.Plan.Events.PlanEventSystemWorkload>()
            .ReverseMap();
            
        CreateMap<Models.Plan.Events.SplitWorkloadEvent, Entities.Plan.Events.SplitWorkloadEvent>()
            .ReverseMap();
            
        CreateMap<Models.Plan.Events.PlanSplitWorkload, Entities.Plan.Events.PlanSplitWorkload>()
            .ReverseMap();
            
        CreateMap<Models.Plan.Events.ChangeCpuEvent, Entities.Plan.Events.ChangeCpuEvent>()
            .ReverseMap();
            
        CreateMap<Models.Plan.Events.ChangeControllerEvent, Entities.Plan.Events.ChangeControllerEvent>()
            .ReverseMap();

        CreateMap<Models.Plan.Events.ChangeDiskEvent, Entities.Plan.Events.ChangeDiskEvent>()
            .ReverseMap();

        CreateMap<Models.Plan.Events.RemoveSystemEvent, Entities.Plan.Events.RemoveSystemEvent>()
            .ReverseMap();

        CreateMap<Models.Plan.Events.RemoveControllerEvent, Entities.Plan.Events.RemoveControllerEvent>()
            .ReverseMap();

        CreateMap<Models.Plan.Events.RemoveDiskEvent, Entities.Plan.Events.RemoveDiskEvent>()
            .ReverseMap();
            
        CreateMap<Models.Plan.Events.AddSystemEvent, Entities.Plan.Events.AddSystemEvent>()
            .ReverseMap();
            
        CreateMap<Models.Plan.Events.CopySystemEvent, Entities.Plan.Events.CopySystemEvent>()
            .ReverseMap();
            
        CreateMap<Models.Plan.Events.CopyVirtualMachineEvent, Entities.Plan.Events.CopyVirtualMachineEvent>()
            .ReverseMap();
            
        CreateMap<Models.Plan.Events.AddVirtualMachineEvent, Entities.Plan.Events.AddVirtualMachineEvent>()
            .ReverseMap();
            
        CreateMap<Models.Plan.Events.ChangeVirtualMachineSettingsEvent, Entities.Plan.Events.ChangeVirtualMachineSettingsEvent>()
            .ReverseMap();
            
        CreateMap<Models.Plan.Events.MoveVirtualMachineEvent, Entities.Plan.Events.MoveVirtualMachineEvent>()
            .ReverseMap();

        CreateMap<Models.Plan.Events.RemoveVirtualMachineEvent, Entities.Plan.Events.RemoveVirtualMachineEvent>()
            .ReverseMap();
    }
}
