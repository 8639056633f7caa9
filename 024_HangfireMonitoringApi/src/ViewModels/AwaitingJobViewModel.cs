using Hal;
using Hal.Attributes;

namespace Hangfire.Monitoring.Api.ViewModels
{
    /// <summary>
    /// HAL view of a job waiting for its parent.
    /// </summary>
    public class AwaitingJobViewModel : Resource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool InAwaitingState { get; set; }
        public string Options { get; set; }
        [DateTimeFormat]
        public long? CreatedAt { get; set; }
        [Embedded]
        public ParentJobViewModel Parent { get; set; }
    }
}
