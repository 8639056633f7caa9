/*
 * HAL resource naming a metric by an Id marked with SanitizeAttribute; MetricDataViewModel builds
 * on it.
 */
using Core.Attributes;
using Hal;

namespace Shared.Api.ViewModels.Metrics
{
    public class MetricViewModel : Resource
    {
        [SanitizeAttribute]
        public string Id { get; set; }
    }
}
