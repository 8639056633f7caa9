/*
 * Abstract breakdown of one workload step into service and delay. Each subclass fixes Type, and
 * the IO subclass also lists its resources.
 */
using Core.EntityFramework.Entities;
using Predictor.Models.Results.Workload;

namespace Predictor.EntityFramework.Entities.Results.Workload
{
    public abstract class Breakdown : GenericEntity<int>
    {
        public abstract BreakdownType Type { get; }
        /// <summary>
        /// Exposes Type as its integer value. The empty private setter lets the property be
        /// assigned without effect, so Type alone decides the value.
        /// </summary>
        internal int BreakdownType { get => (int)Type; private set { } }

        public virtual decimal Service { get; set; }
        public virtual decimal Delay { get; set; }

        public int WorkloadStepId { get; set; }
    }

    public class CpuBreakdown : Breakdown
    {
        public override BreakdownType Type => Predictor.Models.Results.Workload.BreakdownType.Cpu;
    }

    public class IoBreakdown : Breakdown
    {
        public override BreakdownType Type => Predictor.Models.Results.Workload.BreakdownType.Io;

        public virtual System.Collections.Generic.ICollection<Resource> Resources { get; set; }
    }
}
