/*
 * Carries a plan event that splits one system's workload into the listed targets, each with a
 * workload name and Percent.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan.Events
{
    public class SplitWorkloadEvent : PlanEvent
    {
        public PlanEventSystemWorkload Workload { get; set; }

        public ICollection<PlanSplitWorkload> Workloads { get; set; }
    }
}
