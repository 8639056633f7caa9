/*
 * Carries a plan event that removes the named controllers from one named system.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan.Events
{
    public class RemoveControllerEvent : PlanEvent
    {
        public string System { get; set; }

        public IList<string> Controllers { get; set; }
    }
}
