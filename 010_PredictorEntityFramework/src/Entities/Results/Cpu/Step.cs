/*
 * One numbered step of a CPU result, linked by CpuResultId, holding per-workload rows; Workloads
 * starts as an empty list.
 */
using Core.EntityFramework.Entities;
using System.Collections.Generic;

namespace Predictor.EntityFramework.Entities.Results.Cpu
{
    public class Step : GenericEntity<int>
    {
        public int StepNumber { get; set; }

        public int CpuResultId { get; set; }

        public ICollection<Workload> Workloads { get; set; } = new List<Workload>();
    }
}
