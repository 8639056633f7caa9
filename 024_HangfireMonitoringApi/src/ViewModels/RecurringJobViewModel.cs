using Hal;

namespace Hangfire.Monitoring.Api.ViewModels
{
    /// <summary>
    /// Hal Resource for a recurring job. It holds the cron expression, queue and time zone, the
    /// last job's id and state, creation, last and next execution times as nullable longs, and a
    /// Removed flag.
    /// </summary>
    public class RecurringJobViewModel : Resource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public long? CreatedAt { get; set; }
        public string Cron { get; set; }
        public long? LastExecution { get; set; }
        public string LastJobId { get; set; }
        public string LastJobState { get; set; }
        public long? NextExecution { get; set; }
        public string Queue { get; set; }
        public bool Removed { get; set; }
        public string TimeZone { get; set; }
    }
}
