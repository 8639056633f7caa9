/*
 * Holds the plan-level events, which name systems, hosts, virtual machines and workloads by string
 * and refer to hardware by long ids. Every event derives from PlanEvent, which implements
 * IPlanEvent and carries a name, a string type, a step, an id and a set of step and order pairs.
 * Copy and add events collect the systems they create in NewSystems lists that start empty.
 */
using System.Collections.Generic;
using Predictor.Models;
using Predictor.Models.Plan.Events;
using Newtonsoft.Json;

namespace Predictor.EntityFramework.Entities.Plan.Events
{
    /// <summary>
    /// One position of an event, given as a step number and an order within it.
    /// </summary>
    public class PlanEventOrder
    {
        public int Step { get; set; }
        public int Order { get; set; }
    }
    public class PlanEvent : IPlanEvent
    {
        /// <summary>
        /// A collection, so one event can hold several step and order pairs; Step below is a
        /// separate single value.
        /// </summary>
        public ICollection<PlanEventOrder> Order { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A plain string, and no code here ties it to the runtime class of the event.
        /// </summary>
        public string Type { get; set; }
        public int Step { get; set; }
        public int Id { get; set; }
    }

    public class RemoveWorkloadsEvent : PlanEvent
    {
        public string System { get; set; }
        public ICollection<string> Workloads { get; set; }
    }

    public class RemoveVirtualMachineEvent : PlanEvent
    {
        /// <summary>
        /// The host is named by string, and the machines to remove are given as PlanEventSystem
        /// values.
        /// </summary>
        public string Host { get; set; }
        public ICollection<PlanEventSystem> Systems { get; set; }
    }

    public class MoveVirtualMachineEvent : PlanEvent
    {
        public string Host { get; set; }
        public PlanEventSystem Destination { get; set; }
        public ICollection<PlanEventSystem> Systems { get; set; }
    }

    public class MoveWorkloadEvent : PlanEvent
    {
        public string Destination { get; set; }
        public string DestinationVm { get; set; }
        /// <summary>
        /// Each workload names its own source system, so one move can gather workloads from several
        /// systems.
        /// </summary>
        public ICollection<PlanEventSystemWorkload> Workloads { get; set; }
        
    }

    public class PlanSplitWorkload
    {
        public string Workload { get; set; }
        public decimal Percent { get; set; }
    }
    public class SplitWorkloadEvent : PlanEvent
    {
        public PlanEventSystemWorkload Workload { get; set; }
        public ICollection<PlanSplitWorkload> Workloads { get; set; }
    }

    public class ChangeDiskEvent : PlanEvent
    {
        /// <summary>
        /// The disk is a nullable id here, unlike the full definition held by the prediction-level
        /// event.
        /// </summary>
        public long? Disk { get; set; }
        public string System { get; set; }
        /// <summary>
        /// Nullable, so the event can leave the server count unset.
        /// </summary>
        public int? ServerCount { get; set; }
        public ICollection<string> Disks { get; set; }
    }

    public class RemoveDiskEvent : PlanEvent
    {
        public ICollection<string> Disks { get; set; }
        public string System { get; set; }
    }

    public class RemoveSystemEvent : PlanEvent
    {
        public ICollection<string> Systems { get; set; }
    }

    /// <summary>
    /// Growth spread over time, with a growth amount, a growth type held as a string, and the step
    /// where it ends.
    /// </summary>
    public class GrowthOverTimeEvent : PlanEvent
    {
        public ICollection<PlanEventSystem> Systems { get; set; }
        public ICollection<PlanWorkload> Workloads { get; set; }
        public ICollection<PlanEventSystem> VirtualMachines { get; set; }
        public decimal Growth { get; set; }
        public string GrowthType { get; set; }
        public int StepEnd { get; set; }
    }
    public class ChangeCpuEvent : PlanEvent
    {
        /// <summary>
        /// A plain long, unlike the nullable ids of the disk, controller and add-system events, so
        /// an unset CPU reads as 0.
        /// </summary>
        public long CpuId { get; set; }
        public string System { get; set; }
    }
    public class CopySystemEvent : PlanEvent
    {
        public string System { get; set; }
        public string NamePrefix { get; set; }
        public int NumberOfCopies { get; set; }
        /// <summary>
        /// Starts empty, so the systems made by the copy can be added without a null check.
        /// </summary>
        public ICollection<IPlanEventSystem> NewSystems { get; set; } = new List<IPlanEventSystem>();
    }
    public class CopyVirtualMachineEvent : PlanEvent
    {
        public string Host { get; set; }
        public string VirtualMachine { get; set; }
        public string NamePrefix { get; set; }
        public int NumberOfCopies { get; set; }
        /// <summary>
        /// Starts empty, like CopySystemEvent.NewSystems.
        /// </summary>
        public ICollection<IPlanEventSystem> NewSystems { get; set; } = new List<IPlanEventSystem>();
        
    }

    public class PlanEventSystemWorkload
    {
        public string System { get; set; }
        public string Name { get; set; }
    }

    public class AddVirtualMachineEvent : PlanEvent
    {
        public string Host { get; set; }
        public string NamePrefix { get; set; }
        public int CpuCount { get; set; }
        public int CpuReservation { get; set; }
        public int CpuLimit { get; set; }
        public int CpuShares { get; set; }

        public int NumberOfCopies { get; set; }
        public ActivityLevel Activity { get; set; }
        /// <summary>
        /// Starts empty, like the other NewSystems lists.
        /// </summary>
        public ICollection<IPlanEventSystem> NewSystems { get; set; } = new List<IPlanEventSystem>();

    }

    public class RemoveControllerEvent : PlanEvent
    {
        public string System { get; set; }
        public ICollection<string> Controllers { get; set; }
    }

    public class ChangeVirtualMachineSettingsEvent : PlanEvent
    {
        public string Host { get; set; }
        public PlanEventSystem System { get; set; }
        public int CpuCount { get; set; }
        public int CpuReservation { get; set; }
        public int CpuLimit { get; set; }
        public int CpuShares { get; set; }
    }

    /// <summary>
    /// Growth applied at once; TemporaryGrowth marks whether it is meant to stay.
    /// </summary>
    public class ImmediateGrowthEvent : PlanEvent
    {
        public ICollection<PlanEventSystem> Systems { get; set; }
        public ICollection<PlanWorkload> Workloads { get; set; }
        public ICollection<PlanEventSystem> VirtualMachines { get; set; }
        public decimal Growth { get; set; }
        public bool TemporaryGrowth { get; set; }
    }

    public class ChangeControllerEvent : PlanEvent
    {
        /// <summary>
        /// The nullable controller id and IoPathCount let the event leave either value unset.
        /// </summary>
        public long? Controller { get; set; }
        public string System { get; set; }
        public int? IoPathCount { get; set; }
        public ICollection<string> Controllers { get; set; }
    }

    public class AddSystemEvent : PlanEvent
    {
        public string SystemName { get; set; }

        /// <summary>
        /// The platform is held as a string here, not as the PlatformType used by the prediction
        /// events.
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// Cpu and Instance are both nullable ids, so one event class can describe a system with
        /// either a CPU or a cloud instance.
        /// </summary>
        public long? Cpu { get; set; }
        public long? Instance { get; set; }

        public long? Disk { get; set; }
        public int DiskCount { get; set; }
        
        public long? Controller { get; set; }

        public int ControllerCount { get; set; }
        
        /// <summary>
        /// Records which kind of system is being added, next to the nullable hardware ids.
        /// </summary>
        public AddSystemEventType AddSystemType { get; set; }
        public IPlanEventSystem NewSystem { get; set; }

        public bool AutoSize { get; set; }
    }
}
