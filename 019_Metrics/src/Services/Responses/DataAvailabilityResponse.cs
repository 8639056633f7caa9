/*
 * Extends a script execution result with head and body text strings.
 */
using Shared.Services.Responses.ExecuteScript;

namespace Metrics.Services.Responses
{
    public class DataAvailabilityResponse : ExecuteScriptResult
    {
        public string Head {get; set;}
        public string Body {get; set;}

    }
}
