/*
 * Extends IdentityServer event options with a category list that defaults to the wildcard, plus
 * switches for syslog and sensitive data.
 */
using Duende.IdentityServer.Configuration;

namespace AuthenticationServer.Configuration
{
    public class EventsOptions : Duende.IdentityServer.Configuration.EventsOptions
    {
        public List<string> Categories { get; set; } = new () { "*" };

        public bool ForceSysLog { get; set; }

        public bool ShowSensitiveData { get; set; }
    }
}
