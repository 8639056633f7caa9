namespace Shared.Services.Constraints
{
    /// <summary>
    /// Like the metric constraints but without a system id, so it carries only the interval and
    /// Back.
    /// </summary>
    public class GetPropertiesConstraints : IIntervalDataConstraints
    {
        /// <summary>
        /// The interval for which to retrieve configuration.
        /// </summary>
        public IInterval Interval { get; set; }
        
        /// <summary>
        /// The number of configurations to retrieve beginning at the current for given interval time.  If not provided, defaults to 1.
        /// </summary>
        public int? Back { get; set; }
    }
}
