/*
 * Carries a plan event that sends the listed system-and-workload pairs to a destination named by
 * string, with a VM name.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan.Events
{
    public class MoveWorkloadEvent : PlanEvent
    {
        public string Destination { get; set; }

        public string DestinationVm { get; set; }

        public ICollection<PlanEventSystemWorkload> Workloads { get; set; }
    }
}
