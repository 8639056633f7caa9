/*
 * One timestamped console status line from a processing run; Time defaults to the creation moment
 * in UTC.
 */
using System;

namespace Hangfire.Monitoring.Api.Models
{
    public class JobProcessingStatus
    {
        public string Status { get; set; }

        public DateTime Time { get; set; } = DateTime.UtcNow;
    }
}
