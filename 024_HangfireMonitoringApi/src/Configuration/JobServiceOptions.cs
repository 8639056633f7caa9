using System.Collections.Generic;
using Hangfire.Monitoring.Api.Services;

namespace Hangfire.Monitoring.Api.Configuration
{
    /// <summary>
    /// Defines the <see cref="JobServiceOptions"/> type.
    /// </summary>
    public class JobServiceOptions : Dictionary<string, JobOptions>
    {
        /// <summary>
        /// Gets or sets a value indicating whether [show dashboard].
        /// </summary>
        /// <value><c>true</c> if [show dashboard]; otherwise, <c>false</c>.</value>
        public bool ShowDashboard { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [run server].
        /// </summary>
        /// <value>
        /// If the platform will run a Hangfire background job server and process jobs. By default,
        /// set to true.
        /// </value>
        public bool RunServer { get; set; } = true;
    }
}
