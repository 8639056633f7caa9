/*
 * One plan step; the start fields are nullable, so a step may leave month, quarter or year unset.
 */
using Predictor.Models.Plan;

namespace Predictor.Api.ViewModels.Plan
{
    public class PlanStepViewModel
    {
        public StepType StepType { get; set; }
        public int StepCount { get; set; }
        public int? StartMonth { get; set; }
        public int? StartQuarter { get; set; }
        public int? StartYear { get; set; }
        public string CustomLabel { get; set; }

    }
}
