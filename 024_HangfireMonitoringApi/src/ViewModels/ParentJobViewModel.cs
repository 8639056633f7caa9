/*
 * Hal Resource carrying only a job's id and state.
 */
using Hal;

namespace Hangfire.Monitoring.Api.ViewModels
{
    public class ParentJobViewModel : Resource
    {
        public string Id { get; set; }
        public string State { get; set; }
    }
}
