/*
 * Extends the generic Metric store with asynchronous lookups by metric name, by group name, or by
 * both names with an optional metric type.
 */
using Core.Stores;
using Predictor.Models;
using Shared.Models.Metrics;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Predictor.Stores
{

    public interface IMetricStore
        : IGenericStore<Metric>
    {
        Task<Metric>FindByNameAsync(string name, CancellationToken token = default(CancellationToken));
        Task<IList<Metric>>FindByGroupNameAsync(string groupName, CancellationToken token = default(CancellationToken));
        /// <summary>
        /// The metric name comes before the group name here, the reverse of the order used in
        /// IMetricService. type defaults to the enum default.
        /// </summary>
        Task<Metric> FindByNameForGroupAsync(string metricName, string groupName, MetricType type = default, CancellationToken token = default(CancellationToken));
    }
}
