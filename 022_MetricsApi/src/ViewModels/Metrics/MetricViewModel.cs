namespace Metrics.Api.ViewModels.Metrics
{
    /// <summary>
    /// View model of metric information.
    /// </summary>
    public class MetricViewModel : Shared.Api.ViewModels.Metrics.MetricViewModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether this metric is marked as resource.
        /// </summary>
        public bool IsResource { get; set; }

        /// <summary>
        /// Gets or sets unit of measure.
        /// </summary>
        public string Units { get; set; }
    }
}
