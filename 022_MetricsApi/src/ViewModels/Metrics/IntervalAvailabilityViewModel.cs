namespace Metrics.Api.ViewModels.Metrics
{
    /// <summary>
    /// A view model of date range for which a system's data is available.
    /// </summary>
    public class IntervalAvailabilityViewModel
    {
        /// <summary>
        /// Start of availability range.
        /// </summary>
        public long StartTime { get; set; }

        /// <summary>
        /// End of availability range.
        /// </summary>
        public long EndTime { get; set; }
        
        /// <summary>
        /// Interval between each measurement in System data.
        /// </summary>
        public int Interval { get; set; }
    }
}
