/*
 * HAL resource that also counts as a metric data value, holding a name and a series of dated
 * values; Data stays null until set.
 */
using System.Collections.Generic;
using Hal;

namespace Shared.Api.ViewModels.Metrics
{
    public class ResourceMetricDataViewModel : Resource, IMetricDataValueViewModel
    {
        public string Name { get; set; }

        public ICollection<MetricDataValueViewModel> Data { get; set; }
    }
}
