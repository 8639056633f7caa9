namespace Metrics.Services.Responses
{
    /// <summary>
    /// All resource names arrive in one string instead of a list.
    /// </summary>
    public class MetricResources
    {
        /// <summary>
        // A comma separated list of resources
        /// </summary>
        public string Resources { get; set; }
    }
}
