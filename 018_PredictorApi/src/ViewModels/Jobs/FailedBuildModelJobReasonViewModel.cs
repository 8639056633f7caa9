/*
 * Failure detail for a model that failed validation, adding validation errors to the inherited
 * status, step and reason.
 */
namespace Predictor.Api.ViewModels.Jobs
{
    using System.Collections.Generic;

    using Predictor.Api.ViewModels.Validation;

    public class FailedBuildModelJobReasonViewModel : FailedPredictionJobReasonViewModel
    {
        public ICollection<IInvalidModelErrorViewModel> Errors { get; set; }
    }
}
