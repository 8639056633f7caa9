/*
 * Defines plan events: a common interface with an ordering list, a name, a type string, a step
 * number and an id, plus separate interfaces for events that carry workloads, systems or virtual
 * machines. The content interfaces do not inherit IPlanEvent, so an event class implements
 * whichever apply.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Predictor.Models.Plan.Events;
using Predictor.Serialization;

namespace Predictor.Models.Plan
{
    public interface IPlanEvent
    {
        IList<PlanEventOrder> Order { get; set; }
        string Name { get; set; }
        string Type { get; set; }
        int Step { get; set; }
        int Id { get; set; }
    }
}

namespace Predictor.Models.Plan.Events
{
    public interface IPlanWorkloadsEvent
    {
        IList<PlanWorkload> Workloads { get; set; }
    }

    public interface IPlanSystemsEvent
    {
        IList<PlanEventSystem> Systems { get; set; }
    }

    public interface IPlanVirtualMachinesEvent
    {
        IList<PlanEventSystem> VirtualMachines { get; set; }
    }
}
