namespace Predictor.EntityFramework.Entities.Results
{
    /// <summary>
    /// A result read together with the number of steps of its prediction.
    /// </summary>
    public interface IStepResult
    {
        int TotalSteps { get; set; }

        /// <summary>
        /// The steps that this result holds.
        /// </summary>
        int StepCount { get; }
    }
}
