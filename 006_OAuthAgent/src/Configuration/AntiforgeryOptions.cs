using Microsoft.AspNetCore.Antiforgery;

namespace OAuthAgent.Configuration
{
    public class AntiforgeryOptions : Microsoft.AspNetCore.Antiforgery.AntiforgeryOptions
    {
        /// <summary>
        /// Gets/sets if synchronizer token validation is enabled.
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// The fixed name and root path make the antiforgery cookie go to every route on the host.
        /// </summary>
        public AntiforgeryOptions() : base()
        {
            Cookie.Name = "OAUTHAGENT-CSRF";
            Cookie.Path = "/";
        }        
    }
}
