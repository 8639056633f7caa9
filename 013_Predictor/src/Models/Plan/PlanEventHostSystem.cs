/*
 * Event system that also lists the virtual machine systems it hosts.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan
{
    public class PlanEventHostSystem : PlanEventSystem
    {
        public IList<PlanEventSystem> VirtualMachines { get; set; }
    }
}
