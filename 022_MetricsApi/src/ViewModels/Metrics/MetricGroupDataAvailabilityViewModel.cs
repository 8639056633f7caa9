namespace Metrics.Api.ViewModels.Metrics
{
    /// <summary>
    /// A view model of group's data availability.
    /// </summary>
    public class MetricGroupDataAvailabilityViewModel : DataAvailabilityViewModel
    {
        /// <summary>
        /// The name of the group.
        /// </summary>
        [Core.Attributes.SanitizeAttribute]
        public string Group { get; set; }
    }
}
