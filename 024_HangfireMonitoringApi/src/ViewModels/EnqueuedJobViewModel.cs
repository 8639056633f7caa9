/*
 * Hal Resource for an enqueued job, embedded by queues; EnqueuedAt is a nullable long tagged
 * DateTimeFormat.
 */
using Hal;
using Hal.Attributes;

namespace Hangfire.Monitoring.Api.ViewModels
{
    public class EnqueuedJobViewModel : Resource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool InEnqueuedState { get; set; }
        public string State { get; set; }
        [DateTimeFormat]
        public long? EnqueuedAt { get; set; }
    }
}
