/*
 * Defines metric queries keyed by system id that return models directly rather than in Result
 * wrappers, covering group listings, metric data, availability and the high-resolution calendar.
 */
using Metrics.Models;
using Shared.Models.Metrics;
using Shared.Services.Constraints;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Metrics.Services;

public interface IMetricService
{
  Task<IList<MetricGroupDetail>> GetAllMetricGroupsAsync(string systemId);
  Task<IList<Metric>> GetAllForMetricGroupAsync(string systemId, string groupName);
  /// <summary>
  /// Metric data is requested through a single constraints object instead of separate parameters.
  /// </summary>
  Task<IMetricData> GetMetricDataAsync(GetMetricDataConstraints constraints);
  Task<MetricGroupDetail> FindGroupByNameAsync(string systemId, string groupName);
  Task<IList<MetricGroupAvailability>> GetAvailabilityForSystemAsync(string systemId);
  Task<MetricGroupAvailability> GetAvailabilityForMetricGroupAsync(string systemId, string groupName);
  Task<HighResolutionCalendar> GetHighResolutionCalendarForSystemAsync(string systemId);
}
