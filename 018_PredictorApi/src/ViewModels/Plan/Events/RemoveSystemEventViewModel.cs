namespace Predictor.Api.ViewModels.Plan.Events
{
    using System.Collections.Generic;

    /// <summary>
    /// Data container for RemoveSystem events for the REST API.
    /// </summary>
    public class RemoveSystemEventViewModel : PlanEventViewModel
    {
        /// <summary>
        /// Gets or sets the Systems to remove.
        /// </summary>
        public ICollection<string> Systems { get; set; }
    }
}
