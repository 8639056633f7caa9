/*
 * Defines the analytics operations, each keyed by system name and returning its payload wrapped in
 * a Result, covering groups and metrics, metric and per-resource data, resource lists, data
 * availability and the high-resolution calendar.
 */
using Core;
using Metrics.Models;
using Shared.Models;
using Shared.Models.Metrics;
using Shared.Services.Constraints;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Metrics.Services;

public interface IAnalyticService
{
  Task<Result<IList<MetricGroupDetail>>> GetGroupsAndMetricsForSystemAsync(string systemName);
  /// <summary>
  /// The nullable top and bottom counts and interval size let callers leave those limits unset.
  /// </summary>
  Task<Result<IMetricData>> GetMetricDataAsync(string systemName, string groupName, string metricName, int? topCount, int? bottomCount, IInterval interval, long? intervalSize);
  Task<Result<IList<Resource>>> GetResourcesForSystemGroupAndMetricAsync(string systemName, string groupName, string metricName, IInterval interval);
  Task<Result<IMetricData>> GetResourceMetricDataAsync(string systemName, string constraintsGroupName, string constraintsMetricName, string constraintsResourceName, IInterval interval, long? constraintsIntervalSize);
  Task<Result<IList<MetricGroupAvailability>>> GetDataAvailabilityAsync(string systemName);
  Task<Result<HighResolutionCalendar>> GetHighResolutionCalendarAsync(string systemName);
}
