/*
 * One workload's busy value within a CPU result step, linked by StepId.
 */
using Core.EntityFramework.Entities;

namespace Predictor.EntityFramework.Entities.Results.Cpu
{
    public class Workload : GenericEntity<int>
    {
        public string Name { get; set; }
        public decimal Busy { get; set; }

        public int StepId { get; set; }
    }
}
