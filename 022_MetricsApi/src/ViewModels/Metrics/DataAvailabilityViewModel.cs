namespace Metrics.Api.ViewModels.Metrics
{
    /// <summary>
    /// View model for all available data for a specific system.
    /// </summary>
    public class DataAvailabilityViewModel : Hal.Resource
    {
        /// <summary>
        /// Collection of different interval availabilities per available date range.
        /// </summary>
        public System.Collections.Generic.ICollection<IntervalAvailabilityViewModel> Intervals { get; set; }

        /// <summary>
        /// Information about rates at which data has been collected for specific system.
        /// </summary>
        public CollectionRateAvailabilityViewModel CollectionRate { get; set; }
    }
}
