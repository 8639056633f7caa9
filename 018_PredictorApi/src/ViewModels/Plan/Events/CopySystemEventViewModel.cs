namespace Predictor.Api.ViewModels.Plan.Events
{
    /// <summary>
    /// Data container for CopySystemEvent for the REST API.
    /// </summary>
    public class CopySystemEventViewModel : PlanEventViewModel, ICreateSystemsPlanEventViewModel
    {
        /// <summary>
        /// Gets or sets the System Name.
        /// </summary>
        public string System { get; set; }

        /// <summary>
        /// Gets or sets the name prefix.
        /// </summary>
        public string NamePrefix { get; set; }

        /// <summary>
        /// Gets or sets the NumberOfCopies.
        /// </summary>
        public int NumberOfCopies { get; set; }
    }
}
