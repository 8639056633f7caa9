/*
 * Row shape for one entry of the awaiting set, filled from the job's data and current state by
 * MonitoringService.GetAwaiting.
 */
using System;
using Hangfire.Common;

namespace Hangfire.Monitoring.Api.Models
{
    public class AwaitingJobDto
    {
        public string Options { get; set; }

        public string ParentId { get; set; }

        public string ParentState { get; set; }

        public bool InAwaitingState { get; set; }

        public DateTime? CreatedAt { get; set; }

        public Job Job { get; set; }
    }
}
