using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Predictor.Api.Services;

namespace Predictor.Api.Events
{
    /// <summary>
    /// Event representing application startup
    /// </summary>
    public class ApplicationStartupEvent
    {
        /// <summary>
        /// Gets or sets the startup time
        /// </summary>
        public DateTime StartupTime { get; set; }

        /// <summary>
        /// Gets or sets the application version
        /// </summary>
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// Gets or sets the environment
        /// </summary>
        public string Environment { get; set; }

        /// <summary>
        /// Gets or sets the server name
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets the application name
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// Gets or sets the startup configuration details
        /// </summary>
        public Dictionary<string, object> Configuration { get; set; }

        /// <summary>
        /// Gets or sets the startup status
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the startup message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationStartupEvent"/> class
        /// </summary>
        public ApplicationStartupEvent()
        {
            // Configuration is created here so callers can add keys without a null check.
            Configuration = new Dictionary<string, object>();
            // The time is captured in UTC when the object is built.
            StartupTime = DateTime.UtcNow;
            ApplicationName = "Vityl Plans API";
            // The startup logger derives its Success flag from this exact string. Any other value
            // is reported as a failure.
            Status = "Success";
        }
    }
}
