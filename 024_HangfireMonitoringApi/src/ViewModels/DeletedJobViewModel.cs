/*
 * Hal Resource for a deleted job; the deletion time is a nullable long tagged DateTimeFormat.
 */
using Hal;
using Hal.Attributes;

namespace Hangfire.Monitoring.Api.ViewModels
{
    public class DeletedJobViewModel : Resource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool InDeletedState { get; set; }
        [DateTimeFormat]
        public long? DeletedAt { get; set; }
    }
}
