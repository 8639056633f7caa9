/*
 * Hal Resource for a succeeded job. Result is typed object so it can hold any value; duration and
 * finish time are optional.
 */
using Hal;

namespace Hangfire.Monitoring.Api.ViewModels
{
    public class SucceededJobViewModel : Resource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool InSucceededState { get; set; }
        public object Result { get; set; }
        public long? SucceededAt { get; set; }
        public long? Duration { get; set; }
    }
}
