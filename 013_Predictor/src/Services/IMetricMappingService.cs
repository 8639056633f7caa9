/*
 * Declares an asynchronous lookup of one metric mapping by group name, metric name and a metric
 * type that defaults to its enum default.
 */
using Predictor.Models;
using Shared.Models.Metrics;
using System.Threading.Tasks;

namespace Predictor.Services
{
    public interface IMetricMappingService
    {
        Task<MetricMapping> FindMappingAsync(string groupName, string metricName, MetricType type = default);
    }
}
