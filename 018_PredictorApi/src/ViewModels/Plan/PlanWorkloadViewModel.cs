/*
 * One workload of a plan system; the numeric measures are nullable, so each may be left unset.
 */
using Core.Attributes;
using Predictor.Models;

namespace Predictor.Api.ViewModels.Plan
{
    public class PlanWorkloadViewModel
    {
        [Sanitize]
        public string Name { get; set; }

        [IsDefined(typeof(WorkloadAttributeType), AllowNull = true)]
        public string Environment { get; set; }
        public decimal? UserCount { get; set; }
        public decimal? TransactionRate { get; set; }
        public decimal? ConcurrencyLimit { get; set; }
    }
}
