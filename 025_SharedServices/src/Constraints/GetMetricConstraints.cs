namespace Shared.Services.Constraints
{
    /// <summary>
    /// Base for metric queries. The documented default of one for Back is not applied here, so Back
    /// stays null until set.
    /// </summary>
    public class GetMetricConstraints : IIntervalDataConstraints
    {
        /// <summary>
        /// The id of the system in question.
        /// </summary>
        public string SystemId { get; set; }

        /// <summary>
        /// The interval for which to retrieve configuration.
        /// </summary>
        public IInterval Interval { get; set; }
        
        /// <summary>
        /// The number of configurations to retrieve beginning at the current for given interval time.  If not provided, defaults to 1.
        /// </summary>
        public int? Back { get; set; }

        public long? IntervalSize { get; set; }
    }
}
