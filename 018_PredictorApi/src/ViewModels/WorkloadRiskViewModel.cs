/*
 * Holds one workload's per-step risk projections; TotalProjections is set apart from the
 * Projections list, which starts empty.
 */
using Hal;
using System.Collections.Generic;

namespace Predictor.Api.ViewModels
{
    public class WorkloadRiskViewModel
    {
        public string Name { get; set; }

        public int TotalProjections { get; set; }

        public ICollection<WorkloadStepRiskViewModel> Projections { get; set; } = new List<WorkloadStepRiskViewModel>();
    }
}
