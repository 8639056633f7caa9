/*
 * Extends the shared job options with a Delay value that defaults to 15.
 */
using Hangfire.Monitoring.Api.Configuration;

namespace Predictor.Configuration
{
    public class GetSystemListOptions : JobOptions
    {
        public int Delay { get; set; } = 15;
    }
}
