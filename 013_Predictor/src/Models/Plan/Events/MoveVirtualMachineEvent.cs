/*
 * Carries a plan event naming a host, the VMs it lists, and a destination system for them.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan.Events
{
    public class MoveVirtualMachineEvent : PlanEvent
    {
        public string Host { get; set; }

        public IList<PlanEventSystem> Systems { get; set; }

        public PlanEventSystem Destination { get; set; }
    }
}
