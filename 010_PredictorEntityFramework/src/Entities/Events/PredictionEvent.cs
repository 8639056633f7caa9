/*
 * Holds the event types that describe changes to a prediction, such as adding, changing, copying,
 * moving, growing, splitting or removing systems, virtual machines, hardware and workloads. Every
 * event derives from PredictionEvent, which carries a settable Order and a read-only Type; each
 * concrete class fixes Type to one EventType constant. Systems are referenced through
 * PredictionEventSystem, which holds an Id and a Name. PredictionEvent and PredictionEventSystem
 * are read and written as JSON through the custom converters attached by attribute.
 */
using System.Collections.Generic;
using Predictor.EntityFramework.Entities.Hardware;
using Predictor.EntityFramework.Serialization;
using Predictor.Models;
using PlatformType = Predictor.Models.Hardware.PlatformType;
using Newtonsoft.Json;

namespace Predictor.EntityFramework.Entities.Events
{
    /// <summary>
    /// Cloud variant of adding a system, listing its instance definitions; it inherits Type from
    /// AddSystemEvent, so it reports the same EventType.AddSystem as the physical variant and only
    /// its runtime class tells them apart.
    /// </summary>
    public class AddCloudSystemEvent : AddSystemEvent
    {
        public ICollection<InstanceDefinition> Instances { get; set; }
    }

    /// <summary>
    /// Physical variant of adding a system, with one CPU definition, one controller definition and
    /// a count of that controller.
    /// </summary>
    public class AddPhysicalSystemEvent : AddSystemEvent
    {
        public CpuDefinition Cpu { get; set; }
        public ControllerDefinition Controller { get; set; }
        public int ControllerCount { get; set; }
    }

    /// <summary>
    /// Fields shared by both add-system variants; Type is overridden once here, so neither subclass
    /// needs to set it.
    /// </summary>
    public abstract class AddSystemEvent : PredictionEvent
    {
        public override EventType Type => EventType.AddSystem;
        public PredictionEventSystem System { get; set; }
        public PlatformType Platform { get; set; }
        public DiskDefinition Disk { get; set; }
        public int DiskCount { get; set; }
        
    }
    public class AddVirtualMachineEvent : PredictionEvent
    {
        /// <summary>
        /// Starts at 1 rather than 0, so an event built without setting it still has one CPU, while
        /// the reservation, limit and share values below start at 0.
        /// </summary>
        public int CpuCount { get; set; } = 1;
        public PredictionEventSystem System { get; set; }
        /// <summary>
        /// Each virtual machine is referenced by id and name like any other system.
        /// </summary>
        public ICollection<PredictionEventSystem> VirtualMachines { get; set; }
        public int CpuReservation { get; set; }
        public int CpuLimit { get; set; }
        public int CpuShares { get; set; }
        public ActivityLevel Activity { get; set; }

        public override EventType Type => EventType.AddVm;
    }

    public class ChangeControllerEvent : PredictionEvent
    {
        public PredictionEventSystem System { get; set; }
        public BaseControllerDefinition Controller { get; set; }
        public int IoPathCount { get; set; } 
        /// <summary>
        /// Controllers are held only as strings here, next to the single definition in Controller.
        /// </summary>
        public IList<string> Controllers { get; set; }

        public override EventType Type => EventType.ChangeController;
    }

    public class ChangeCpuEvent : PredictionEvent
    {
        public PredictionEventSystem System { get; set; }
        public BaseCpuDefinition Cpu { get; set; }
        public override EventType Type => EventType.ChangeCpu;
    }

    public class ChangeDiskEvent : PredictionEvent
    {
        public PredictionEventSystem System { get; set; }
        public BaseDiskDefinition Disk { get; set; }
        public int ServerCount { get; set; }
        public IList<string> Disks { get; set; }
        public override EventType Type => EventType.ChangeDisk;
    }

    public class ChangeVirtualMachineSettingsEvent : PredictionEvent
    {
        /// <summary>
        /// Starts at 1 for the same reason as AddVirtualMachineEvent.CpuCount.
        /// </summary>
        public int CpuCount { get; set; } = 1;
        public PredictionEventSystem System { get; set; }
        public int CpuReservation { get; set; }
        public int CpuLimit { get; set; }
        public int CpuShares { get; set; }

        public override EventType Type => EventType.ChangeVmSettings;
    }

    public class CopySystemEvent : PredictionEvent
    {
        public PredictionEventSystem System { get; set; }
        public IList<PredictionEventSystem> Systems { get; set; }
        public override EventType Type => EventType.CopySystem;
    }

    public class GrowthEvent : PredictionEvent
    {
        /// <summary>
        /// Growth can target systems, named workloads and virtual machines together in one event.
        /// </summary>
        public ICollection<PredictionEventSystem> Systems { get; set; }

        public ICollection<string> Workloads { get; set; }

        public ICollection<PredictionEventSystem> VirtualMachines { get; set; }
        /// <summary>
        /// A decimal rather than a double, so rates keep exact decimal digits.
        /// </summary>
        public decimal GrowthRate { get; set; }
        public bool RemoveGrowthAfterStep { get; set; }
        public int BaseGrowthOnStep { get; set; }
        public override EventType Type => EventType.Growth;
    }

    public class MoveVirtualMachineEvent : PredictionEvent
    {
        public ICollection<PredictionEventSystem> Systems { get; set; }
        public PredictionEventSystem Destination { get; set; }
        public override EventType Type => EventType.MoveVm;
    }

    public class MoveWorkloadEvent : PredictionEvent
    {
        /// <summary>
        /// Starts as an empty list, so callers can add to it without a null check; most other
        /// collections in these events start as null.
        /// </summary>
        public IList<PredictionEventSystemWorkload> Workloads { get; set; } = new List<PredictionEventSystemWorkload>();
        public PredictionEventSystem Destination { get; set; }
        public PredictionEventSystem DestinationVm { get; set; }
        public override EventType Type => EventType.MoveWorkload;
    }
    
    /// <summary>
    /// Newtonsoft cannot create an abstract type by itself, so reading any value typed as
    /// PredictionEvent depends on this converter.
    /// </summary>
    [JsonConverter(typeof(PredictionEventJsonConverter))]
    public abstract class PredictionEvent
    {
        /// <summary>
        /// Read-only and computed in every subclass, so a value in incoming JSON cannot change an
        /// event's type.
        /// </summary>
        public abstract EventType Type { get; }

        /// <summary>
        /// Order is the only settable member that every event has.
        /// </summary>
        public int Order { get; set; }

    }

    [JsonConverter(typeof(PredictionEventSystemJsonConverter))]
    public class PredictionEventSystem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        
    }

    /// <summary>
    /// A system that also lists its virtual machines; it can be stored wherever a
    /// PredictionEventSystem is expected.
    /// </summary>
    public class PredictionEventHostSystem : PredictionEventSystem
    {
        public ICollection<PredictionEventSystem> VirtualMachines { get; set; }
    }

    /// <summary>
    /// Pairs one system with the name of one workload on it, so moves and splits can name workloads
    /// on different systems in one event.
    /// </summary>
    public class PredictionEventSystemWorkload
    {
        public PredictionEventSystem System { get; set; }
        public string Workload { get; set; }
    }

    public class RemoveControllerEvent : PredictionEvent
    {
        public PredictionEventSystem System { get; set; }
        public IList<string> Controllers { get; set; }
        public override EventType Type => EventType.RemoveController;
    }

    public class RemoveDiskEvent : PredictionEvent
    {
        public PredictionEventSystem System { get; set; }
        public IList<string> Disks { get; set; }
        public override EventType Type => EventType.RemoveDisk;
    }

    public class RemoveSystemEvent : PredictionEvent
    {
        public IList<PredictionEventSystem> Systems { get; set; }
        public override EventType Type => EventType.RemoveSystem;
    }

    public class RemoveWorkloadEvent : PredictionEvent
    {
        public PredictionEventSystem System { get; set; }
        public IList<string> Workloads { get; set; }
        public override EventType Type => EventType.RemoveWorkload;
    }

    /// <summary>
    /// One share of a split, as a workload name with a decimal percent.
    /// </summary>
    public class SplitWorkload
    {
        public string Workload { get; set; }
        public decimal Percent { get; set; }
    }
    public class SplitWorkloadEvent : PredictionEvent
    {
        public PredictionEventSystemWorkload Workload { get; set; }
        /// <summary>
        /// Starts empty, like MoveWorkloadEvent.Workloads.
        /// </summary>
        public ICollection<SplitWorkload> Workloads { get; set; } = new List<SplitWorkload>();
        public override EventType Type => EventType.SplitWorkload;
    }
}
