/*
 * Hal Resource for a failed job. It holds the exception type, message and details, the state
 * reason, and the failure and next-retry times as nullable longs tagged DateTimeFormat.
 */
using Hal;
using Hal.Attributes;

namespace Hangfire.Monitoring.Api.ViewModels
{
    public class FailedJobViewModel : Resource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ExceptionDetails { get; set; }
        public string ExceptionMessage { get; set; }
        public string ExceptionType { get; set; }
        public bool InFailedState { get; set; }
        [DateTimeFormat]
        public long? FailedAt { get; set; }
        [DateTimeFormat]
        public long? NextRetry { get; set; }
        public string Reason { get; set; }
    }
}
