using Hal;

namespace Hangfire.Monitoring.Api.ViewModels
{
    /// <summary>
    /// Hal Resource for a job awaiting retry, with its state, reason, and optional retry and
    /// creation times.
    /// </summary>
    public class RetryJobViewModel : Resource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string State { get; set; }
        public string Reason { get; set; }
        public long? RetryAt { get; set; }
        public long? CreatedAt { get; set; }
    }
}
