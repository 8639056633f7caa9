/*
 * A plan event system that also holds its virtual machines as event systems.
 */
using System.Collections.Generic;

namespace Predictor.EntityFramework.Entities.Plan
{
    public class PlanEventHostSystem : PlanEventSystem
    {
        public ICollection<PlanEventSystem> VirtualMachines { get; set; }
    }
}
