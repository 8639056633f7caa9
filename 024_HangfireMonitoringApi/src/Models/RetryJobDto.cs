/*
 * Row shape for one entry of the retries set, carrying its reason and next retry time, as built by
 * GetRetry.
 */
using System;
using Hangfire.Common;

namespace Hangfire.Monitoring.Api.Models
{
    public class RetryJobDto
    {
        public Job Job { get; set; }

        public string State { get; set; }

        public string Reason { get; set; }

        public DateTime? RetryAt { get; set; }

        public DateTime? CreatedAt { get; set; }
    }
}
