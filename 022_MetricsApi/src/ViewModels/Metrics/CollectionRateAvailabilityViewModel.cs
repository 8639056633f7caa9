namespace Metrics.Api.ViewModels.Metrics
{
    /// <summary>
    /// View model for collection rate of data.
    /// </summary>
    public class CollectionRateAvailabilityViewModel
    {
        /// <summary>
        /// Collection rate start time.
        /// </summary>
        public long StartTime { get; set; }
        /// <summary>
        /// Collection rate end time.
        /// </summary>
        public long EndTime { get; set; }
        /// <summary>
        /// Collection rate interval.
        /// </summary>
        public int Interval { get; set; }
    }
}
