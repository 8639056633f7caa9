/*
 * One workload on a plan system: its name and environment, with an optional user count,
 * transaction rate and concurrency limit.
 */
namespace Predictor.Models.Plan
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
