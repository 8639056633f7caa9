using Hal;

namespace Hangfire.Monitoring.Api.ViewModels
{
    /// <summary>
    /// HAL view of a job fetched from a queue by a worker.
    /// </summary>
    public class FetchedJobViewModel : Resource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string State { get; set; }
        [DateTimeFormat]
        public long? FetchedAt { get; set; }
    }
}
