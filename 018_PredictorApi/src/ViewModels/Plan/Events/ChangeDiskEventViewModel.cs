namespace Predictor.Api.ViewModels.Plan.Events
{
    using System.Collections.Generic;

    /// <summary>
    /// Data container for ChangeDisk to grow/shrink plans for the REST API.
    /// </summary>
    public class ChangeDiskEventViewModel : PlanEventViewModel
    {
        /// <summary>
        /// Gets or sets the System Name.
        /// </summary>
        public string System { get; set; }

        /// <summary>
        /// Gets or sets the disk.
        /// </summary>
        public long? Disk { get; set; }

        /// <summary>
        /// Gets or sets the number of users mounted disks.
        /// </summary>
        public int? ServerCount { get; set; }
        
        /// <summary>
        /// Gets or sets the list of available disks for a given system.
        /// </summary>
        public ICollection<string> Disks { get; set; }
    }
}
