/*
 * Extends the shared analytic service with predictor queries, each returned asynchronously and
 * wrapped in a Result. They cover model input text for a system, metric data, default time periods
 * for a system or a group, and the discovered CPU, IO controllers or cloud instance used for
 * system profiles. Profile lookups take an optional interval that defaults to null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Core;
using Predictor.Models;
using Predictor.Models.Profile;
using Core.Paging;
using Shared.Models.Metrics;
using Shared.Services.Constraints;

namespace Predictor.Services
{
    public interface IAnalyticService : Shared.Services.IAnalyticService
    {
        Task<Result<string>> GetModelInputAsync(string systemName, IInterval interval, string workloadSetName = null);

        Task<Result<MetricData>> GetMetricDataAsync(string systemId, string groupName,
            string metricName, MetricType type, IInterval interval, long? intervalSize);

        Task<Result<DefaultTimePeriod>> GetDefaultTimePeriodAsync(string systemName, IInterval interval, long? intervalSize);
        Task<Result<DefaultTimePeriod>> GetDefaultTimePeriodForGroupAsync(string groupName, IInterval interval, long? intervalSize);

        Task<Result<DiscoveredCpu>> GetSystemProfileCpuAsync(string systemName, IInterval interval = null);
        Task<Result<IList<DiscoveredController>>> GetSystemProfileIoAsync(string systemName, IInterval interval = null);

        Task<Result<DiscoveredInstance>> GetSystemProfileInstanceAsync(Shared.Models.System system);
    }
}
