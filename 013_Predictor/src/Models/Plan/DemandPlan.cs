/*
 * Holds a plan's name, group, step settings, list of plan events and the user who last modified
 * it.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan
{
    public class DemandPlan
    {
        public string Name { get; set; }

        public string Group { get; set; }

        public PlanStep Steps { get; set; }

        public IList<IPlanEvent> Events { get; set; }

        public string ModifiedBy { get; set; }
    }
}
