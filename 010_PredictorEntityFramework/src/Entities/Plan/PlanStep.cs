/*
 * Describes one plan step by a StepType, a count, an optional start month, quarter or year, and an
 * optional custom label.
 */
using Predictor.Models.Plan;

namespace Predictor.EntityFramework.Entities.Plan
{
    public class PlanStep
    {
        public StepType Type { get; set; }
        public int Count { get; set; }

        public int? StartMonth { get; set; }
        public int? StartQuarter { get; set; }
        public int? StartYear { get; set; }

        public string CustomLabel { get; set; }
    }
}
