/*
 * Carries a plan event that removes the named disks from one named system.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan.Events
{
    public class RemoveDiskEvent : PlanEvent
    {
        public IList<string> Disks { get; set; }

        public string System { get; set; }
    }
}
