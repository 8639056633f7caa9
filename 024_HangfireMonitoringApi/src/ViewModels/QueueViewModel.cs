using System.Collections.Generic;
using Hal;
using Hal.Attributes;

namespace Hangfire.Monitoring.Api.ViewModels
{
    /// <summary>
    /// Hal Resource for a queue: name, length, optional fetched count and its enqueued jobs.
    /// </summary>
    public class QueueViewModel : Resource
    {
        public string Name { get; set; }
        public long Length { get; set; }
        public long? Fetched { get; set; }
        /// <summary>
        /// Starts as an empty list, so the collection is non-null unless a caller assigns null.
        /// </summary>
        [Embedded]
        public ICollection<EnqueuedJobViewModel> EnqueuedJobs { get; set; } = new List<EnqueuedJobViewModel>();
    }
}
