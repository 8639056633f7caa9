using System.Collections.Generic;
using Core.Attributes;

namespace Shared.Api.ViewModels.Metrics
{
    /// <summary>
    /// A metric together with its samples. Data is typed by the interface, so it can hold plain
    /// samples, table rows or resource series. Data starts as an empty list.
    /// </summary>
    public class MetricDataViewModel : MetricViewModel
    {
        /// <summary>
        /// The metric name e.g. Share1.Global.SAN-ARRAY.CPU Utilization 
        /// </summary>
        [SanitizeAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Interval in unix time of the time of the latest and earliest data captured.
        /// </summary>
        public IntervalViewModel Interval { get; set; }

        /// <summary>
        /// List of data values.
        /// </summary>
        public ICollection<IMetricDataValueViewModel> Data { get; set; } = new List<IMetricDataValueViewModel>();
    }
}
