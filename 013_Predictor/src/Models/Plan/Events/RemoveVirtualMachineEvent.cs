/*
 * Carries a plan event that removes the listed VMs, with their host given by name.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan.Events
{
    public class RemoveVirtualMachineEvent : PlanEvent
    {
        public string Host { get; set; }

        public IList<PlanEventSystem> Systems { get; set; }
    }
}
