/*
 * Carries a plan event that removes the named workloads from one named system.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan.Events
{
    public class RemoveWorkloadEvent : PlanEvent
    {
        public string System { get; set; }

        public IList<string> Workloads { get; set; }
    }
}
