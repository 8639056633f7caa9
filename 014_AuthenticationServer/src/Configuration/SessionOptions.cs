using Microsoft.AspNetCore.Http;
using System;

namespace AuthenticationServer.Configuration
{
    /// <summary>
    /// Configuration class for session cookie management.
    /// </summary>
    public class SessionOptions
    {
        /// <summary>
        /// Gets or sets the timeout after which a cookie should be removed.
        /// </summary>
        /// <value>
        /// The timeout.
        /// </value>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromHours(1);

        /// <summary>
        /// Gets or sets a value indicating whether [sliding expiration].
        /// </summary>
        /// <value>
        /// <c>true</c> if [sliding expiration]; otherwise, <c>false</c>.
        /// </value>
        public bool SlidingExpiration { get; set; } = true;

        /// <summary>
        /// Gets or sets the same site policy of the authentication cookie.
        /// </summary>
        /// <value>
        /// The same site policy.
        /// </value>
        public SameSiteMode SameSiteMode { get; set; } = SameSiteMode.Lax;
    }
}
