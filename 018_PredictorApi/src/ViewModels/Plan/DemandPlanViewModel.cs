/*
 * Request body model for a demand plan: a name and modifier, with the group, the steps and the
 * event list marked required for data-annotation validation.
 */
using Predictor.Api.ViewModels.Plan.Events;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Predictor.Api.ViewModels.Plan
{
    public class DemandPlanViewModel
    {
        public string Name { get; set; }

        [Required]
        public string Group { get; set; }

        [Required]
        public PlanStepViewModel Steps { get; set; }

        [Required]
        public IList<IPlanEventViewModel> Events { get; set; }

        public string ModifiedBy { get; set; }
    }
}
