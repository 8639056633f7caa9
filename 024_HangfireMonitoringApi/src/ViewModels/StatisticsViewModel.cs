/*
 * Hal Resource holding job counts per state, plus queue, recurring and server totals, each a long.
 */
using Hal;

namespace Hangfire.Monitoring.Api.ViewModels
{
    public class StatisticsViewModel : Resource
    {
        public long Deleted { get; set; }
        public long Enqueued { get; set; }
        public long Failed { get; set; }
        public long Processing { get; set; }
        public long Queues { get; set; }
        public long Recurring { get; set; }
        public long Scheduled { get; set; }
        public long Servers { get; set; }
        public long Succeeded { get; set; }
    }
}
