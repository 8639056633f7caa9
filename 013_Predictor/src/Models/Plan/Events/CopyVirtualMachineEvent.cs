/*
 * Plan event that copies one virtual machine on a host NumberOfCopies times under a name prefix;
 * NewSystems starts as an empty list.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan.Events
{
    public class CopyVirtualMachineEvent : PlanEvent
    {
        public string Host { get; set; }

        public string VirtualMachine { get; set; }

        public string NamePrefix { get; set; }

        public int NumberOfCopies { get; set; }

        public IList<IPlanEventSystem> NewSystems { get; set; } = new List<IPlanEventSystem>();
    }
}
