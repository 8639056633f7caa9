/*
 * A plan workload with a name and environment, plus optional user count, transaction rate and
 * concurrency limit, all decimals.
 */
namespace Predictor.EntityFramework.Entities.Plan
{
    public class PlanWorkload
    {
        public string Name { get; set; }
        public string Environment { get; set; }

        public decimal? UserCount { get; set; }

        public decimal? TransactionRate { get; set; }
        public decimal? ConcurrencyLimit { get; set; }
    }
}
