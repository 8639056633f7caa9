/*
 * Extends the workload view model with a step total and per-step details; Steps starts as an empty
 * list.
 */
using Shared.Api.ViewModels;
using System.Collections.Generic;

namespace Predictor.Api.ViewModels
{
    public class WorkloadResultViewModel : WorkloadViewModel
    {
        public int TotalSteps { get; set; }

        public ICollection<WorkloadStepDetailsViewModel> Steps { get; set; } = new List<WorkloadStepDetailsViewModel>();
    }
}
