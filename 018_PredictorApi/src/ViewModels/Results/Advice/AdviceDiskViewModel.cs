using Core;

namespace Predictor.Api.ViewModels.Results.Advice
{
    /// <summary>
    /// View model for a disk, specific to the advice analysis.
    /// </summary>
    public class AdviceDiskViewModel
    {
        /// <summary>
        /// The name of the disk.
        /// </summary>
        public string Name { get; set; }
    }
}
