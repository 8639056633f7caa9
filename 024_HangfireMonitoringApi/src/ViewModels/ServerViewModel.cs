using Hal;
using Hal.Attributes;
using System;
using System.Collections.Generic;

namespace Hangfire.Monitoring.Api.ViewModels
{
    /// <summary>
    /// Hal Resource for a server, with its worker count, optional heartbeat and embedded queue
    /// list.
    /// </summary>
    public class ServerViewModel : Resource
    {
        public string Name { get; set; }
        public string Id { get; set; }
        /// <summary>
        /// Defaults to the moment of construction, in Unix milliseconds.
        /// </summary>
        public long StartedAt { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public long? Heartbeat { get; set; }
        [Embedded]
        public ICollection<EmbeddedQueueViewModel> Queues { get; set; }
        public int WorkersCount { get; set; }
    }
}
