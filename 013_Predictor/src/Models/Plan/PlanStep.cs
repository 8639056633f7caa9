/*
 * Sets how a plan is split into steps: the step type and count, an optional start month, quarter
 * and year, and a custom label.
 */
using System;
using Newtonsoft.Json;

namespace Predictor.Models.Plan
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
