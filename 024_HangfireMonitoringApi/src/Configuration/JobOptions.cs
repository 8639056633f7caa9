using System;

namespace Hangfire.Monitoring.Api.Configuration
{
    /// <summary>
    /// Defines the <see cref="JobOptions"/> type.
    /// </summary>
    public class JobOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Gets or sets the schedule.
        /// </summary>
        /// <value>The schedule.</value>
        public string Schedule { get; set; } = "0 0 * * *";

        /// <summary>
        /// Gets or sets the time zone.
        /// </summary>
        /// <value>The time zone.</value>
        public string TimeZone { get; set; } = "local";
    }
}
