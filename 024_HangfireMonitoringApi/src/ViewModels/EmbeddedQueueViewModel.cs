/*
 * Hal Resource naming one queue, listed in a server's Queues collection.
 */
using Hal;

namespace Hangfire.Monitoring.Api.ViewModels
{
    public class EmbeddedQueueViewModel : Resource
    {
        public string Name { get; set; }
    }
}
