/*
 * Plan event that changes a system's controller, with an optional controller id, IO path count and
 * controller names.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan.Events
{
    public class ChangeControllerEvent : PlanEvent
    {
        public long? Controller { get; set; }

        public string System { get; set; }

        public int? IoPathCount { get; set; }

        public IList<string> Controllers { get; set; }
    }
}
