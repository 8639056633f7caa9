/*
 * Adds a response breakdown to a step view model, starting as an empty list.
 */
using System.Collections.Generic;

namespace Predictor.Api.ViewModels
{
    public class WorkloadStepDetailsViewModel : WorkloadStepViewModel
    {
        public ICollection<BreakdownViewModel> ResponseBreakdown { get; set; } = new List<BreakdownViewModel>();
    }
}
