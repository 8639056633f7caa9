namespace Predictor.Api.ViewModels.Plan.Events
{
    using Predictor.Models;

    /// <summary>
    /// Data container for ChangeCpu to grow/shrink plans for the REST API.
    /// </summary>
    public class ChangeCpuEventViewModel : PlanEventViewModel
    {
        /// <summary>
        /// Gets or sets the cpu id.
        /// </summary>
        public long CpuId { get; set; }

        /// <summary>
        /// Gets or sets the System Name.
        /// </summary>
        public string System { get; set; }
    }
}
