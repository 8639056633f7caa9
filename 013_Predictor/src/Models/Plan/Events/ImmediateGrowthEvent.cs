/*
 * Carries a plan event for growth applied at once to the listed systems, workloads and VMs, with a
 * flag marking the growth as temporary.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan.Events
{
    public class ImmediateGrowthEvent : PlanEvent, IPlanSystemsEvent, IPlanWorkloadsEvent,
        IPlanVirtualMachinesEvent
    {
        public IList<PlanEventSystem> Systems { get; set; }

        public IList<PlanWorkload> Workloads { get; set; }

        public IList<PlanEventSystem> VirtualMachines { get; set; }

        public decimal Growth { get; set; }

        public bool TemporaryGrowth { get; set; }
    }
}
