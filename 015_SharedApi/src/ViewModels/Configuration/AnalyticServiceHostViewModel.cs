namespace Shared.Api.ViewModels.Configuration
{
    /// <summary>
    /// Describes Analytic Service states on host.
    /// </summary>
    public class AnalyticServiceHostViewModel
    {
        /// <summary>
        /// Is this host a primary analytical engine host.
        /// </summary>
        public bool IsPrimary { get; set; }

        public string Host { get; set; }

        /// <summary>
        /// This host's sync state, including heartbeat and disabled queues and topics.
        /// </summary>
        public AnalyticServiceSyncStatusViewModel SyncStatus { get; set; }
    }
}
