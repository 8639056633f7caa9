using Hal;

namespace Hangfire.Monitoring.Api.ViewModels
{
    /// <summary>
    /// Hal Resource for a scheduled job, with optional scheduled and enqueued times.
    /// </summary>
    public class ScheduledJobViewModel : Resource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool InScheduledState { get; set; }
        public long? ScheduledAt { get; set; }
        public long? EnqueuedAt { get; set; }
    }
}
