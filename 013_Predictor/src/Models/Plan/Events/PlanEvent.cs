/*
 * Carries the base plan-event fields that subclasses share: a name, a type string, a step, an Id
 * and a list of step-and-order pairs.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan.Events
{
    public class PlanEvent : IPlanEvent
    {
        public IList<PlanEventOrder> Order { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public int Step { get; set; }

        public int Id { get; set; }
    }
}
