/*
 * Extends PlanBaseSystem with a system's plan settings: an optional start and end time held as
 * long values, and a workload set with its workloads. It also holds virtual and assigned virtual
 * systems, optional CPU and IO values, error and host flags, virtual machine text, and whether the
 * user chose the time.
 */
using System.Collections.Generic;

namespace Predictor.EntityFramework.Entities.Plan
{
    public class PlanSystem : PlanBaseSystem
    {
        public long? StartTime { get; set; }
        public long? EndTime { get; set; }

        public string WorkloadSet { get; set; }
        public IList<PlanWorkload> Workloads { get; set; }

        public IList<PlanBaseSystem> VirtualSystems { get; set; }
        public IList<PlanBaseSystem> AssignedVirtualSystems { get; set; }

        public decimal? Cpu { get; set; }
        public decimal? Io { get; set; }

        public bool HasError { get; set; }
        public bool IsHost { get; set; }

        public string VirtualMachineText { get; set; }
        public bool UserSelectedTime { get; set; }
    }
}
