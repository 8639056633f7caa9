/*
 * Extends Resource with one Name property, marked for the sanitize attribute's handling.
 */
using Hal;

namespace Metrics.Api.ViewModels
{
    public class MetricResourceViewModel: Resource
    {
        [Core.Attributes.SanitizeAttribute]
        public string Name { get; set; }
        public MetricResourceViewModel()
        {
        }
    }
}
