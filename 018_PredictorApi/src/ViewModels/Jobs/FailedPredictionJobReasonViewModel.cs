/*
 * Failure detail holding the status, step and reason copied from a prediction failure result.
 */
namespace Predictor.Api.ViewModels.Jobs
{
    public class FailedPredictionJobReasonViewModel : IFailedJobReasonViewModel
    {
        public string Status { get; set; }

        public string Step { get; set; }

        public string Reason { get; set; }
    }
}
