/*
 * Converts prediction events between the domain models in Predictor.Models.Events and the
 * persisted Entities.Events classes, in both directions. Two polymorphic base maps, from
 * IPredictionEvent to the entity PredictionEvent and back, send each runtime event type to its
 * matching concrete map. Nearly every concrete event map is declared once and reversed, with the
 * model's Type member left alone on the way back. AddSystemEvent is the exception: it is handed
 * whole to AddSystemEventConverter in both directions. The nested system and workload types used
 * by the events get their own two-way maps at the end.
 */
using AutoMapper;
using Predictor.EntityFramework.Mappers.Converters;
using Predictor.Models;
using Predictor.Models.Events;

namespace Predictor.EntityFramework.Mappers;

public class PredictionEventMapperProfile : Profile
{
    public PredictionEventMapperProfile()
    {
        // When AutoMapper is asked to map an IPredictionEvent, each Include picks the concrete map
        // by the source object's runtime type. For example, a GrowthEvent passed as
        // IPredictionEvent comes out as an entity GrowthEvent, not as the base entity. A model
        // event whose type is not listed here is mapped by this base map alone.
        CreateMap<IPredictionEvent, Entities.Events.PredictionEvent>()
            .Include<GrowthEvent, Entities.Events.GrowthEvent>()
            .Include<ChangeControllerEvent, Entities.Events.ChangeControllerEvent>()
            .Include<ChangeCpuEvent, Entities.Events.ChangeCpuEvent>()
            .Include<ChangeDiskEvent, Entities.Events.ChangeDiskEvent>()
            .Include<RemoveControllerEvent, Entities.Events.RemoveControllerEvent>()
            .Include<RemoveDiskEvent, Entities.Events.RemoveDiskEvent>()
            .Include<RemoveSystemEvent, Entities.Events.RemoveSystemEvent>()
            .Include<RemoveWorkloadEvent, Entities.Events.RemoveWorkloadEvent>()
            .Include<MoveWorkloadEvent, Entities.Events.MoveWorkloadEvent>()
            .Include<SplitWorkloadEvent, Entities.Events.SplitWorkloadEvent>()
            .Include<CopySystemEvent, Entities.Events.CopySystemEvent>()
            .Include<AddSystemEvent, Entities.Events.AddSystemEvent>()
            .Include<AddVirtualMachineEvent, Entities.Events.AddVirtualMachineEvent>()
            .Include<MoveVirtualMachineEvent, Entities.Events.MoveVirtualMachineEvent>()
            .Include<ChangeVirtualMachineSettingsEvent, Entities.Events.ChangeVirtualMachineSettingsEvent>()
            ;

        // This is the read side of the map above. A loaded entity typed as the base
        // PredictionEvent is turned into the concrete model event that matches its runtime type.
        // The list holds the same fifteen pairs as the write side, only in a slightly different
        // order, and that order has no effect on which map is chosen.
        CreateMap<Entities.Events.PredictionEvent, IPredictionEvent>()
            .Include<Entities.Events.GrowthEvent, GrowthEvent>()
            .Include<Entities.Events.ChangeCpuEvent, ChangeCpuEvent>()
            .Include<Entities.Events.ChangeControllerEvent, ChangeControllerEvent>()
            .Include<Entities.Events.ChangeDiskEvent, ChangeDiskEvent>()
            .Include<Entities.Events.RemoveControllerEvent, RemoveControllerEvent>()
            .Include<Entities.Events.RemoveDiskEvent, RemoveDiskEvent>()
            .Include<Entities.Events.RemoveSystemEvent, RemoveSystemEvent>()
            .Include<Entities.Events.RemoveWorkloadEvent, RemoveWorkloadEvent>()
            .Include<Entities.Events.MoveWorkloadEvent, MoveWorkloadEvent>()
            .Include<Entities.Events.SplitWorkloadEvent, SplitWorkloadEvent>()
            .Include<Entities.Events.CopySystemEvent, CopySystemEvent>()
            .Include<Entities.Events.AddSystemEvent, AddSystemEvent>()
            .Include<Entities.Events.AddVirtualMachineEvent, AddVirtualMachineEvent>()
            .Include<Entities.Events.MoveVirtualMachineEvent, MoveVirtualMachineEvent>()
            .Include<Entities.Events.ChangeVirtualMachineSettingsEvent, ChangeVirtualMachineSettingsEvent>()
            ;

        // The ForMember after ReverseMap configures the reverse map, from entity to model. So when
        // an event is loaded, the mapper never writes the model's Type member from the entity. The
        // forward map, from model to entity, still maps every member by name. The same pattern
        // repeats for each event map below.
        CreateMap<GrowthEvent, Entities.Events.GrowthEvent>()
            .ReverseMap()
            .ForMember(x => x.Type, opt => opt.Ignore())
            ;

        CreateMap<ChangeControllerEvent, Entities.Events.ChangeControllerEvent>()
            .ReverseMap()
            .ForMember(x => x.Type, opt => opt.Ignore())
            ;

        CreateMap<ChangeCpuEvent, Entities.Events.ChangeCpuEvent>()
            .ReverseMap()
            .ForMember(x => x.Type, opt => opt.Ignore())
            ;

        CreateMap<ChangeDiskEvent, Entities.Events.ChangeDiskEvent>()
            .ReverseMap()
            .ForMember(x => x.Type, opt => opt.Ignore())
            ;

        CreateMap<RemoveControllerEvent, Entities.Events.RemoveControllerEvent>()
            .ReverseMap()
            .ForMember(x => x.Type, opt => opt.Ignore())
            ;

        CreateMap<RemoveDiskEvent, Entities.Events.RemoveDiskEvent>()
            .ReverseMap()
            .ForMember(x => x.Type, opt => opt.Ignore())
            ;

        CreateMap<RemoveSystemEvent, Entities.Events.RemoveSystemEvent>()
            .ReverseMap()
            .ForMember(x => x.Type, opt => opt.Ignore())
            ;

        CreateMap<RemoveWorkloadEvent, Entities.Events.RemoveWorkloadEvent>()
            .ReverseMap()
            .ForMember(x => x.Type, opt => opt.Ignore())
            ;

        CreateMap<MoveWorkloadEvent, Entities.Events.MoveWorkloadEvent>()
            .ReverseMap()
            .ForMember(x => x.Type, opt => opt.Ignore())
            ;

        // Maps SplitWorkload in both directions by member name, with no member ignored, unlike the
        // event maps around it.
        CreateMap<SplitWorkload, Entities.Events.SplitWorkload>()
            .ReverseMap()
            ;

        CreateMap<SplitWorkloadEvent, Entities.Events.SplitWorkloadEvent>()
            .ReverseMap()
            .ForMember(x => x.Type, opt => opt.Ignore())
            ;

        CreateMap<CopySystemEvent, Entities.Events.CopySystemEvent>()
            .ReverseMap()
            .ForMember(x => x.Type, opt => opt.Ignore())
            ;

        // AddPhysicalSystemEvent and AddCloudSystemEvent get their own two-way maps, but neither
        // pair appears in the Include lists of the base maps above.
        CreateMap<AddPhysicalSystemEvent, Entities.Events.AddPhysicalSystemEvent>()
            .ReverseMap()
            .ForMember(x => x.Type, opt => opt.Ignore())
            ;

        CreateMap<AddCloudSystemEvent, Entities.Events.AddCloudSystemEvent>()
            .ReverseMap()
            .ForMember(x => x.Type, opt => opt.Ignore())
            ;

        // ConvertUsing hands the whole conversion to AddSystemEventConverter, so no member
        // configuration applies here. AutoMapper builds that converter type and calls its Convert
        // method. Because both directions name the same type, it must implement ITypeConverter for
        // each pair.
        CreateMap<AddSystemEvent, Entities.Events.AddSystemEvent>().ConvertUsing<AddSystemEventConverter>();
        CreateMap<Entities.Events.AddSystemEvent, AddSystemEvent>().ConvertUsing<AddSystemEventConverter>();

        CreateMap<AddVirtualMachineEvent, Entities.Events.AddVirtualMachineEvent>()
            .ReverseMap()
            .ForMember(x => x.Type, opt => opt.Ignore())
            ;

        CreateMap<ChangeVirtualMachineSettingsEvent, Entities.Events.ChangeVirtualMachineSettingsEvent>()
            .ReverseMap()
            .ForMember(x => x.Type, opt => opt.Ignore())
            ;

        CreateMap<MoveVirtualMachineEvent, Entities.Events.MoveVirtualMachineEvent>()
            .ReverseMap()
            .ForMember(x => x.Type, opt => opt.Ignore())
            ;

        // Include is declared on both sides of ReverseMap, so a PredictionEventHostSystem held in
        // a PredictionEventSystem member keeps its concrete type whether it is being saved or
        // loaded.
        CreateMap<PredictionEventSystem, Entities.Events.PredictionEventSystem>()
            .Include<PredictionEventHostSystem, Entities.Events.PredictionEventHostSystem>()
            .ReverseMap()
            .Include<Entities.Events.PredictionEventHostSystem, PredictionEventHostSystem>()
            ;

        CreateMap<PredictionEventHostSystem, Entities.Events.PredictionEventHostSystem>()
            .ReverseMap()
            ;

        // Workload entries on a system are mapped both ways by member name.
        CreateMap<PredictionEventSystemWorkload, Entities.Events.PredictionEventSystemWorkload>()
            .ReverseMap();
    }
}
