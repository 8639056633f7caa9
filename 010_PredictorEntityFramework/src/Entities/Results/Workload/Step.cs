/*
 * One numbered step of a workload result with an optional risk score and throughput, plus its
 * breakdowns, which start as an empty list.
 */
using Core.EntityFramework.Entities;
using System.Collections.Generic;

namespace Predictor.EntityFramework.Entities.Results.Workload
{
    public class Step : GenericEntity<int>
    {
        public int StepNumber { get; set; }
        public decimal? RiskScore { get; set; }
        public decimal? Throughput { get; set; }

        public ICollection<Breakdown> Breakdowns { get; set; } = new List<Breakdown>();

        public int WorkloadResultId { get; set; }
    }
}
