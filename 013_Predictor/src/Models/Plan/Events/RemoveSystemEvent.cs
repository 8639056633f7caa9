/*
 * Carries a plan event that removes the systems listed by name.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan.Events
{
    public class RemoveSystemEvent : PlanEvent
    {
        public IList<string> Systems { get; set; }
    }
}
