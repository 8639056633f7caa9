/*
 * Plan event that adds virtual machines to a host. It carries a name prefix, the number of copies,
 * the CPU count, reservation, limit and shares, and an activity level.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan.Events
{
    public class AddVirtualMachineEvent : PlanEvent
    {
        public string Host { get; set; }

        public string NamePrefix { get; set; }

        public int CpuCount { get; set; }

        public int CpuReservation { get; set; }

        public int CpuLimit { get; set; }

        public int CpuShares { get; set; }

        public int NumberOfCopies { get; set; }

        public ActivityLevel Activity { get; set; }

        /// <summary>
        /// Starts as an empty list, so entries can be added without a null check.
        /// </summary>
        public IList<IPlanEventSystem> NewSystems { get; set; } = new List<IPlanEventSystem>();
    }
}
