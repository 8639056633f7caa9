namespace Predictor.Api.ViewModels.Plan.Events
{
    using System.Collections.Generic;

    /// <summary>
    /// Data container for ChangeController to grow/shrink plans for the REST API.
    /// </summary>
    public class ChangeControllerEventViewModel : PlanEventViewModel
    {
        /// <summary>
        /// Gets or sets the System Name.
        /// </summary>
        public string System { get; set; }

        /// <summary>
        /// Gets or sets the controllers.
        /// </summary>
        public long? Controller { get; set; }

        /// <summary>
        /// Gets or sets the number of controller-channel-paths.
        /// </summary>
        public int? IoPathCount { get; set; }

        /// <summary>
        /// Gets or sets the list of available controllers for a given system.
        /// </summary>
        public ICollection<string> Controllers { get; set; }
    }
}
