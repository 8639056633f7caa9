/*
 * Describes one target of a workload split: a workload name and its Percent value.
 */
namespace Predictor.Models.Plan.Events
{
    public class PlanSplitWorkload
    {
        public string Workload { get; set; }

        public decimal Percent { get; set; }
    }
}
