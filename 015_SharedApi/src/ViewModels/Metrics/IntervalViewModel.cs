namespace Shared.Api.ViewModels.Metrics
{
    /// <summary>
    /// Start and end of a data range as Unix time values, held as long.
    /// </summary>
    public class IntervalViewModel
    {
        /// <summary>
        /// Start date of data in Unix time.
        /// </summary>
        public long Start { get; set; }

        /// <summary>
        /// End date of data in Unix time.
        /// </summary>
        public long End { get; set; }
    }
}
