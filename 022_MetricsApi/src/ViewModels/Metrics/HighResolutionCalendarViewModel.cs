namespace Metrics.Api.ViewModels.Metrics
{
    using Newtonsoft.Json;

    /// <summary>
    /// View model for high resolution calendar.
    /// </summary>
    public class HighResolutionCalendarViewModel : Hal.ResourceCollection<long>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HighResolutionCalendarViewModel"/> class.
        /// </summary>
        /// <param name="values">High resolution calendar values.</param>
        public HighResolutionCalendarViewModel(System.Collections.Generic.IEnumerable<long> values)
            : base("Data", values)
        {
        }

        /// <summary>
        /// High resolution calendar's unique identifier.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// High resolution calendar name.
        /// </summary>
        [JsonProperty("Name")]
        public string MetricName { get; set; }

        /// <summary>
        /// Gets or sets high resolution calendar interval.
        /// </summary>
        public Shared.Api.ViewModels.Metrics.IntervalViewModel Interval { get; set; }
    }
}
