using System.Collections.Generic;
using Hal;

namespace Hangfire.Monitoring.Api.ViewModels
{
    /// <summary>
    /// HAL view of one job with its state history.
    /// </summary>
    public class JobViewModel : Resource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        [DateTimeFormat]
        public long? CreatedAt { get; set; }
        [DateTimeFormat]
        public long? ExpireAt { get; set; }
        public IDictionary<string, string> Properties { get; set; }
        public IList<JobStateHistoryViewModel> History { get; set; }
    }

    /// <summary>
    /// One state the job went through.
    /// </summary>
    public class JobStateHistoryViewModel
    {
        public string StateName { get; set; }
        public string Reason { get; set; }
        [DateTimeFormat]
        public long CreatedAt { get; set; }
        public IDictionary<string, string> Data { get; set; }
    }

    /// <summary>
    /// A processing state, with the console lines the job wrote while in it.
    /// </summary>
    public class JobProcessingStateHistoryViewModel : JobStateHistoryViewModel
    {
        public IList<JobProcessingStatusViewModel> Statuses { get; set; }
    }

    public class JobProcessingStatusViewModel
    {
        public string Status { get; set; }
        [DateTimeFormat]
        public long Timestamp { get; set; }
    }
}
