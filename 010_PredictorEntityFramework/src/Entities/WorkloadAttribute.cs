/*
 * Named workload attribute with an optional type and optional user, transaction rate and
 * concurrency limit values, all decimals.
 */
using Predictor.Models;

namespace Predictor.EntityFramework.Entities
{
    public class WorkloadAttribute
    {
        public string Name { get; set; }
        public WorkloadAttributeType? Type { get; set; }
        public decimal? Users { get; set; }
        public decimal? TransactionRate { get; set; }
        public decimal? ConcurrencyLimit { get; set; }
    }
}
