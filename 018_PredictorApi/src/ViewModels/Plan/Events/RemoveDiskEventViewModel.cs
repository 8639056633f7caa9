namespace Predictor.Api.ViewModels.Plan.Events
{
    using System.Collections.Generic;

    /// <summary>
    /// Data container for RemoveDisk to shrink plans for the REST API.
    /// </summary>
    public class RemoveDiskEventViewModel : PlanEventViewModel
    {
        /// <summary>
        /// Gets or sets the System Name.
        /// </summary>
        public string System { get; set; }

        /// <summary>
        /// Gets or sets the disk Names.
        /// </summary>
        public ICollection<string> Disks { get; set; }
    }
}
