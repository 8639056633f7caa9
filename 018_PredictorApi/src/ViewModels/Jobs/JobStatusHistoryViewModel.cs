namespace Predictor.Api.ViewModels.Jobs
{
    /// <summary>
    /// One timeline entry. Reason is set only for state history entries, not for the created or
    /// processing entries.
    /// </summary>
    public class JobStatusHistoryViewModel
    {
        /// <summary>
        /// Gets or sets the date the state corresponds to in milliseconds since Jan 1 1970.
        /// </summary>
        public long Date { get; set; }

        public string Status { get; set; }

        public string Reason { get; set; }
    }
}
