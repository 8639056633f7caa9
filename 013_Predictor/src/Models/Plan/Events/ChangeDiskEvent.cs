/*
 * Plan event that changes a system's disk, with an optional disk id, server count and disk names.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan.Events
{
    public class ChangeDiskEvent : PlanEvent
    {
        public long? Disk { get; set; }

        public string System { get; set; }

        public int? ServerCount { get; set; }

        public IList<string> Disks { get; set; }
    }
}
