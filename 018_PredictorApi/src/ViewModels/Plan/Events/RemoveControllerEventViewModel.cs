namespace Predictor.Api.ViewModels.Plan.Events
{
    using System.Collections.Generic;

    /// <summary>
    /// Data container for RemoveController to shrink plans for the REST API.
    /// </summary>
    public class RemoveControllerEventViewModel : PlanEventViewModel
    {
        /// <summary>
        /// Gets or sets the System Name.
        /// </summary>
        public string System { get; set; }

        /// <summary>
        /// Gets or sets the controllers.
        /// </summary>
        public ICollection<string> Controllers { get; set; }
    }
}
