using Hal;

namespace Hangfire.Monitoring.Api.ViewModels
{
    /// <summary>
    /// Hal Resource for a running job, with the server running it and an optional start time.
    /// </summary>
    public class ProcessingJobViewModel : Resource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool InProcessingState { get; set; }
        public long? StartedAt { get; set; }
        public string Server { get; set; }
    }
}
