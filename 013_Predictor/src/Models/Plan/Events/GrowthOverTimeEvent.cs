/*
 * Carries a plan event for growth across steps, applied to the listed systems, workloads and VMs,
 * with a growth amount, a growth type string and an end step.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan.Events
{
    public class GrowthOverTimeEvent : PlanEvent, IPlanSystemsEvent, IPlanWorkloadsEvent, IPlanVirtualMachinesEvent
    {
        public IList<PlanEventSystem> Systems { get; set; }

        public IList<PlanWorkload> Workloads { get; set; }

        public IList<PlanEventSystem> VirtualMachines { get; set; }

        public decimal Growth { get; set; }

        public string GrowthType { get; set; }

        public int StepEnd { get; set; }
    }
}
