/*
 * Base for workload advice that adds CPU and IO fractions, plus a disk list starting empty, to the
 * common advice fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Predictor.Models.Results.Workload.Advice
{
    public abstract class WorkloadAdvice : BaseAdvice
    {
        public decimal CpuFraction { get; set; }

        public decimal IoFraction { get; set; }

        public IList<Disk> Disks { get; set; } = new List<Disk>();
    }
}
