/*
 * A system within a prediction plan. It extends the base identity with an optional start and end
 * time, a workload set and workload list, virtual and assigned virtual systems, and optional CPU
 * and IO figures. It also has flags for errors, the host role and a user-chosen time, plus text
 * about its virtual machines.
 */
using System.Collections.Generic;

namespace Predictor.Models.Plan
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
