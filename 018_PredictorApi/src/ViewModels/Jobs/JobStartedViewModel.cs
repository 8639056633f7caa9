namespace Predictor.Api.ViewModels.Jobs
{
    using Hal;

    /// <summary>
    /// Job started view model.
    /// </summary>
    public class JobStartedViewModel : Resource
    {
        /// <summary>
        /// Gets or sets the created job id.
        /// </summary>
        public int JobId { get; set; }
    }
}
