namespace Predictor.Api.ViewModels.Jobs
{
    /// <summary>
    /// The detail of a failed job's status; each kind of failure has its own view model.
    /// </summary>
    public interface IFailedJobReasonViewModel
    {
    }
}
