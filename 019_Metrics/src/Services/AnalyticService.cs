/*
 * Builds JSON execute-script requests for a remote analytics service, sends them over a message
 * queue and turns the replies into metric groups, metric data, resource lists, a high-resolution
 * calendar and data availability. Each public method validates its arguments and fills a constant
 * request template. The values it substitutes pass through EscapeJson and the interval helpers,
 * and the request goes to the queue named in the options. Each reply goes through the same steps:
 * an empty reply becomes a failed Result, the JSON is deserialized, errors in the returned logs
 * are only reported, an unsuccessful status becomes a failed Result, and the payload is parsed
 * into typed rows. Deserialization and parsing exceptions become failed Results, while argument
 * errors, interval errors and exceptions from sending propagate to the caller.
 */
using Core;
using Core.Exceptions;
using Core.Serialization;
using Metrics.Models;
using Metrics.Services.Responses;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MqConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Configuration;
using Shared.Extensions;
using Shared.Models;
using Shared.Models.Metrics;
using Shared.Services.Constraints;
using Shared.Services.Responses;
using Shared.Services.Responses.ExecuteScript;
using Shared.Services.Responses.Parsers;
using Shared.Services.Responses.Table;

namespace Metrics.Services;

/// <summary>
/// Analytic service implementation.
/// </summary>
public class AnalyticService : IAnalyticService
{
#region Private members

  /// <summary>
  /// Message-queue client; every request goes through its SendAsync with the queue name taken from
  /// _options.
  /// </summary>
  private readonly IMqService _service;
  /// <summary>
  /// Options value captured once in the constructor, so the request queue name stays fixed for this
  /// instance's lifetime.
  /// </summary>
  private readonly AnalyticOptions _options;
  /// <summary>
  /// Turns the table-shaped payload of a reply into a list of rows of the requested model type;
  /// used by every public method except the data-availability one.
  /// </summary>
  private readonly ITableResultParser _tableParser;
  /// <summary>
  /// Deserializes the raw reply string, and in GetDataAvailabilityAsync also the nested body string
  /// inside it.
  /// </summary>
  private readonly ISerializer _serializer;
  private readonly ILogger<AnalyticService> _logger;

#endregion

  /// <summary>
  /// Default constructor.
  /// </summary>
  /// <param name="service">Mq service to use.</param>
  /// <param name="optionsAccessor">Options accessor to get the analytic configuration.</param>
  /// <param name="tableParser">Table result parser.</param>
  /// <param name="serializer">Serializer.</param>
  /// <param name="loggerFactory">Logger factory to use.</param>
  public AnalyticService(IMqService service, IOptionsSnapshot<AnalyticOptions> optionsAccessor, ITableResultParser tableParser, ISerializer serializer, ILoggerFactory loggerFactory)
  {
    _service = service ?? throw new ArgumentNullException(nameof(service));
    // A null accessor and an accessor whose Value is null both throw the same
    // ArgumentNullException for optionsAccessor.
    _options = optionsAccessor?.Value ?? throw new ArgumentNullException(nameof(optionsAccessor));
    _tableParser = tableParser ?? throw new ArgumentNullException(nameof(tableParser));
    _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
    // The logger is created from the factory here, so a null factory fails at construction rather
    // than at the first log call.
    _logger = loggerFactory?.CreateLogger<AnalyticService>() ?? throw new ArgumentNullException(nameof(loggerFactory));
  }

#region IAnalyticService Members

  /// <inheritdoc />
  public async Task<Result<IList<MetricGroupDetail>>> GetGroupsAndMetricsForSystemAsync(string systemName)
  {
    // The trace is written before validation, so a call with a null or empty name still appears in
    // the log before the exception.
    _logger.LogTrace($"Getting groups and metrics for system '{systemName}'.");

    // Empty strings are also rejected with ArgumentNullException, not ArgumentException; callers
    // catching by type must expect this one.
    if (string.IsNullOrEmpty(systemName))
    {
      throw new ArgumentNullException(nameof(systemName));
    }

    //parameters: system
    const string requestFormat = "{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"Get Metric Support\",\"inputs\":{{\"object\":\"{0}\"}}}}}}";
    // Doubled braces in the template are literal braces for string.Format; only {0} is
    // substituted. The system name is escaped first, so a quote inside it becomes \" rather than
    // ending the JSON string.
    var request = string.Format(requestFormat,
                                EscapeJson(systemName));

    // Sending sits outside the try block, so an exception from the queue client reaches the caller
    // instead of becoming a failed Result.
    var result = await _service.SendAsync(request, _options.AnalyticRequestQueue);

    // A null or empty reply is reported as a failure here rather than being handed to the
    // deserializer.
    if (string.IsNullOrEmpty(result))
    {
      var error = $"Could not get supported metrics and groups for system '{systemName}' from Automated Analytics.";
      _logger.LogDebug(error);

      return Result<IList<MetricGroupDetail>>.Failure(new Exception(error));
    }

    _logger.LogTrace("Value returned from Automated Analytics:");
    _logger.LogTrace(result);

    try
    {
      // No custom settings are passed here, so floating-point numbers are read however the
      // serializer does by default.
      var response = await _serializer.DeserializeAsync<ResultResponse<TableDataResult>>(result);
      _logger.LogDebug($"Received supported metrics and groups for system '{systemName}' from '{response.Host}'.");

      // Errors in the returned logs are only logged; they do not fail the call, which is decided
      // solely by Succeeded below.
      if (response.Logs.HasErrors)
      {
        _logger.LogError($"Automated Analytics logs have returned errors: {Environment.NewLine}{string.Join(Environment.NewLine, response.Logs.Errors)}");
      }

      if (!response.Succeeded)
      {
        _logger.LogError($"Error status '{response.Status}' received retrieving supported metrics and groups for system '{systemName}' from '{response.Host}': {response.ErrorMessage}");

        // The failure carries the service's own error message, not its status.
        return Result<IList<MetricGroupDetail>>.Failure(new Exception(response.ErrorMessage));
      }

      // Rows are grouped by MetricGroup. LINQ GroupBy keeps groups in the order their key first
      // appears and rows in source order, so rows A/x, B/y, A/z give group A with x and z, then
      // group B with y. ToList forces the whole projection inside the try, so a bad row is caught
      // below.
      return Result<IList<MetricGroupDetail>>.Success((await _tableParser.ParseAsync<MetricSupport>(response.Result))
                                              .GroupBy(x => x.MetricGroup)
                                              .Select(x => new MetricGroupDetail
                                                           {
                                                             Name   = x.Key,
                                                             Metrics = x.Select(p => new Metric
                                                                                     {
                                                                                       Name        = p.Name,
                                                                                       Type        = GetMetricType(p),
                                                                                       Description = p.Description,
                                                                                       DisplayName = p.DisplayName,
                                                                                       Units       = p.Units
                                                                                     })
                                                                        .ToList()
                                                           })
                                              .ToList());
    }
    catch (Exception ex)
    {
      // Deserialization and table parsing errors alike end up here and are returned as the
      // failure.
      _logger.LogError("Failed to parse result returned from Automated Analytics.", ex);

      return Result<IList<MetricGroupDetail>>.Failure(ex);
    }
  }

  /// <summary>
  /// Classifies a metric by its name suffix first, then by its reported data type, defaulting to
  /// Basic.
  /// </summary>
  private MetricType GetMetricType(MetricSupport metricSupport)
  {
    // The suffix check runs first, so a name ending in (Aggregated) is Aggregated even when its
    // data type is the series-array one checked below.
    if (metricSupport.Name.EndsWith("(Aggregated)"))
    {
      return MetricType.Aggregated;
    }

    //although all resource metrics return this data type, in case an individual metric returns this type without being flagged as a resource metric,
    //  we should check for it
    if (string.Equals(metricSupport.DataType, "class com.sl.surveyor.data.SeriesArray", StringComparison.OrdinalIgnoreCase))
    {
      return MetricType.Resource;
    }

    // Anything else, including a null data type, is Basic.
    return MetricType.Basic;
  }

  /// <inheritdoc />
  public async Task<Result<IMetricData>> GetMetricDataAsync(string systemName, string groupName, string metricName, int? topCount, int? bottomCount, IInterval interval, long? intervalSize)
  {
    // As in the other methods, the trace is written before the arguments are checked.
    _logger.LogTrace($"Getting metric data for system '{systemName}', group '{groupName}', and metric '{metricName}'.");

    if (string.IsNullOrEmpty(systemName))
    {
      throw new ArgumentNullException(nameof(systemName));
    }

    if (string.IsNullOrEmpty(groupName))
    {
      throw new ArgumentNullException(nameof(groupName));
    }

    if (string.IsNullOrEmpty(metricName))
    {
      throw new ArgumentNullException(nameof(metricName));
    }

    if (interval is null)
    {
      throw new ArgumentNullException(nameof(interval));
    }

    // topCount and bottomCount are mutually exclusive; when neither is set, the top location and a
    // very large count are sent below.
    if (topCount.HasValue && bottomCount.HasValue)
    {
      throw new ArgumentException("topCount and bottomCount cannot be used together.");
    }

    // GetIntervalSizeParameter is called with its default flag, so it returns a non-empty summary
    // entry in both cases, and the comma prefix joins it after the interval entry in slot {4}. For
    // intervalSize 300 the inputs read ..."interval":"Last 24 Hours","summary":"300"..., and for
    // null they carry "summary":"".
    var summaryType = GetIntervalSizeParameter(intervalSize);
    if (!string.IsNullOrEmpty(summaryType))
    {
      summaryType = $",{summaryType}";
    }

    //parameters: object, metricName, metricGroupName, interval, summaryType, resourceFilter, location (top or bottom), count
    const string requestFormat = "{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"Get System Data By Group\",\"inputs\":{{\"system\":\"{0}\",\"metric-name\":\"{1}\",\"metric-group\":\"{2}\",{3}{4},\"resource-filter\":\"\",\"location\":\"{5}\",\"count\":\"{6}\"}}}}}}";
    // Slot {5} is bottom only when bottomCount is given; slot {6} takes whichever count is set.
    // For bottomCount 5 the request asks for location bottom and count 5, and for topCount 10 it
    // asks for top and 10.
    var request = string.Format(requestFormat,
                                EscapeJson(systemName),
                                EscapeJson(metricName),
                                EscapeJson(groupName),
                                GetIntervalParameter(interval),
                                summaryType,
                                bottomCount.HasValue ? "bottom" : "top",
                                topCount ?? bottomCount ?? 999999999 //if neither are specified, use a massive number to try to get everything back
                               );

    var result = await _service.SendAsync(request, _options.AnalyticRequestQueue);

    // An empty reply fails before any deserialization, with a message naming all three requested
    // parts.
    if (string.IsNullOrEmpty(result))
    {
      var error = $"Could not get data for metric '{metricName}', group '{groupName}', and system '{systemName}' from Automated Analytics.";
      _logger.LogDebug(error);

      return Result<IMetricData>.Failure(new Exception(error));
    }

    _logger.LogTrace("Value returned from Automated Analytics:");
    _logger.LogTrace(result);

    try
    {
      // Reading JSON floating-point numbers as decimal keeps metric values exactly as written
      // instead of rounding them to the nearest double.
      var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
                                   {
                                     FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal
                                   };
      var response = await _serializer.DeserializeAsync<ResultResponse<MetricDataResult>>(result, jsonSerializerSettings);
      _logger.LogDebug($"Received metric data for system '{systemName}', group '{groupName}', and metric '{metricName}' from '{response.Host}'.");

      if (response.Logs.HasErrors)
      {
        _logger.LogError($"Automated Analytics logs have returned errors: {Environment.NewLine}{string.Join(Environment.NewLine, response.Logs.Errors)}");
      }

      if (!response.Succeeded)
      {
        _logger.LogError($"Error status '{response.Status}' received retrieving data for metric '{metricName}', group '{groupName}' and system '{systemName}' from '{response.Host}': {response.ErrorMessage}");

        return Result<IMetricData>.Failure(new Exception(response.ErrorMessage));
      }

      // The reply's own metric descriptor decides the type and therefore which row model is
      // parsed. The requested name is kept as Name, while MetricName comes from the reply.
      var dataType = response.Result.Metric.GetMetricType();
      var values   = await ParseMetricDataValuesAsync(response, dataType);

      return Result<IMetricData>.Success(new MetricData
                                         {
                                           Name       = metricName,
                                           Type       = dataType,
                                           MetricName = response.Result.Name.GetMetricName(),
                                           Interval   = response.Result.Interval,
                                           Units      = response.Result.Units,
                                           Values     = values
                                         });
    }
    catch (Exception ex)
    {
      _logger.LogError("Failed to parse result returned from Automated Analytics.", ex);

      return Result<IMetricData>.Failure(ex);
    }
  }

  /// <summary>
  /// Picks the row model for the detected type; Aggregated and any other unlisted type fall back to
  /// the Basic model. Every branch casts to IMetricDataValue, so the caller always gets the same
  /// list type.
  /// </summary>
  private async Task<IList<IMetricDataValue>> ParseMetricDataValuesAsync(ResultResponse<MetricDataResult> response, MetricType dataType)
      => dataType switch
         {
           MetricType.Basic      => (await _tableParser.ParseAsync<MetricDataValue>(response.Result)).Cast<IMetricDataValue>().ToList(),
           MetricType.Resource   => (await _tableParser.ParseAsync<ResourceMetricDataValue>(response.Result)).Cast<IMetricDataValue>().ToList(),
           MetricType.HiResource => (await _tableParser.ParseAsync<TableMetricDataValue>(response.Result)).Cast<IMetricDataValue>().ToList(),
           _                     => (await _tableParser.ParseAsync<MetricDataValue>(response.Result)).Cast<IMetricDataValue>().ToList()
         };

  /// <inheritdoc/>
  public async Task<Result<HighResolutionCalendar>> GetHighResolutionCalendarAsync(string systemName)
  {
    // Here the argument check comes before the trace, unlike the other public methods.
    if (string.IsNullOrEmpty(systemName))
    {
      throw new ArgumentNullException(nameof(systemName));
    }

    _logger.LogTrace($"Getting high resolution calendar for system '{systemName}'.");

    //parameters: object
    const string requestFormat = "{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"Get System Data\",\"inputs\":{{\"object\":\"{0}\",\"metric\":\"/Performance Monitor/High Resolution Calendar\",\"interval\":\"Last 24 Hours\",\"location\":\"top\",\"count\":\"999999999\"}}}}}}";
    // Unlike the other requests, the metric path, interval, location and count are fixed in the
    // template; only the system is substituted.
    var request = string.Format(requestFormat,
                                EscapeJson(systemName));
      
    var result = await _service.SendAsync(request, _options.AnalyticRequestQueue);

    if (string.IsNullOrEmpty(result))
    {
      var error = $"Could not get high resolution calendar for system '{systemName}' from Automated Analytics.";
      _logger.LogDebug(error);

      return Result<HighResolutionCalendar>.Failure(new Exception(error));
    }

    _logger.LogTrace("Value returned from Automated Analytics:");
    _logger.LogTrace(result);

    try
    {
      var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
                                   {
                                     FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal
                                   };
      // Uses the same decimal float handling as the metric data requests, since the reply has the
      // same shape.
      var response = await _serializer.DeserializeAsync<ResultResponse<MetricDataResult>>(result, jsonSerializerSettings);
      _logger.LogDebug($"Received high resolution calendar for system '{systemName}' from '{response.Host}'.");

      if (response.Logs.HasErrors)
      {
        _logger.LogError($"Automated Analytics logs have returned errors: {Environment.NewLine}{string.Join(Environment.NewLine, response.Logs.Errors)}");
      }

      if (!response.Succeeded)
      {
        _logger.LogError($"Error status '{response.Status}' received retrieving high resolution calendar for system '{systemName}' from '{response.Host}': {response.ErrorMessage}");

        return Result<HighResolutionCalendar>.Failure(new Exception(response.ErrorMessage));
      }

      var dataType = response.Result.Metric.GetMetricType();

      // A successful reply whose metric is not of the HiResource type means there is no calendar.
      // A 404 among the returned log errors gives a NotFoundException, and anything else gives a
      // NotSupportedException. Both come back as failures rather than being thrown.
      if(dataType != MetricType.HiResource)
      {
        if(response.Logs.Errors.Any(x => x.Contains("404 Not Found")))
        {
          _logger.LogDebug($"No high resolution calendar for system '{systemName}' was found.");

          return Result<HighResolutionCalendar>.Failure(new NotFoundException($"High resolution calendar for system '{systemName}' was not found."));
        }

        _logger.LogDebug($"No high resolution calendar for system '{systemName}' was found.");

        return Result<HighResolutionCalendar>.Failure(new NotSupportedException($"High resolution calendar for system '{systemName}' is not supported."));
      }

      // Rows are parsed as calendar values; Name is a fixed label, while MetricName comes from the
      // reply.
      var values   = await _tableParser.ParseAsync<HighResolutionCalendarValue>(response.Result);

      return Result<HighResolutionCalendar>.Success(new HighResolutionCalendar
                                         {
                                           Name       = "HighResolutionCalendar",
                                           Type       = dataType,
                                           MetricName = response.Result.Name.GetMetricName(),
                                           Interval   = response.Result.Interval,
                                           Units      = response.Result.Units,
                                           Values     = values
                                         });
    }
    catch (Exception ex)
    {
      _logger.LogError("Failed to parse result returned from Automated Analytics.", ex);

      return Result<HighResolutionCalendar>.Failure(ex);
    }
  }

  /// <inheritdoc />
  public async Task<Result<IList<Resource>>> GetResourcesForSystemGroupAndMetricAsync(string systemName, string groupName, string metricName, IInterval interval)
  {
    _logger.LogTrace($"Getting resources for metric '{metricName}', group '{groupName}' and system '{systemName}'.");

    if (string.IsNullOrEmpty(systemName))
    {
      throw new ArgumentNullException(nameof(systemName));
    }

    if (string.IsNullOrEmpty(groupName))
    {
      throw new ArgumentNullException(nameof(groupName));
    }

    if (string.IsNullOrEmpty(metricName))
    {
      throw new ArgumentNullException(nameof(metricName));
    }

    if (interval is null)
    {
      throw new ArgumentNullException(nameof(interval));
    }

    //parameters: object, metricName, metricGroupName, interval, location (top or bottom), count
    const string requestFormat = "{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"Get System Resources\",\"inputs\":{{\"system\":\"{0}\",\"metric-group\":\"{1}\",\"metric-name\":\"{2}\",{3},\"location\":\"top\",\"count\":\"999999999\"}}}}}}";
    // Resources are always requested from the top with a very large count. No summary entry is
    // included, so the interval entry in {3} is followed directly by location.
    var request = string.Format(requestFormat,
                                EscapeJson(systemName),
                                EscapeJson(groupName),
                                EscapeJson(metricName),
                                GetIntervalParameter(interval));

    // As elsewhere, a sending exception is not caught and propagates to the caller.
    var result = await _service.SendAsync(request, _options.AnalyticRequestQueue);

    if (string.IsNullOrEmpty(result))
    {
      var error = $"Could not get resources for metric '{metricName}', group '{groupName}', and system '{systemName}' from Automated Analytics.";
      _logger.LogDebug(error);

      return Result<IList<Resource>>.Failure(new Exception(error));
    }

    _logger.LogTrace("Value returned from Automated Analytics:");
    _logger.LogTrace(result);

    try
    {
      // The reply is a table whose rows carry the resource list as text, read below.
      var response = await _serializer.DeserializeAsync<ResultResponse<TableDataResult>>(result);
      _logger.LogDebug($"Received resources for metric '{metricName}', group '{groupName}', and system '{systemName}' from '{response.Host}'.");

      if (response.Logs.HasErrors)
      {
        _logger.LogError($"Automated Analytics logs have returned errors: {Environment.NewLine}{string.Join(Environment.NewLine, response.Logs.Errors)}");
      }

      if (!response.Succeeded)
      {
        _logger.LogError($"Error status '{response.Status}' received retrieving resources for metric '{metricName}', group '{groupName}', and system '{systemName}' from '{response.Host}': {response.ErrorMessage}");

        return Result<IList<Resource>>.Failure(new Exception(response.ErrorMessage));
      }

      var results = await _tableParser.ParseAsync<MetricResources>(response.Result);

      // Only the first row is used; any further rows are reported as a warning and ignored.
      if (results.Count > 1)
      {
        _logger.LogWarning($"More than 1 resource list returned for metric '{metricName}', group '{groupName}' and system '{systemName}'.  Using first entry.");
      }

      // The first row's Resources field is a comma-separated list. Empty segments are dropped but
      // spaces are not trimmed, so "a,,b, c" gives a, b and " c". A missing row or missing field
      // yields an empty list, and so a successful empty result.
      var resources = results.FirstOrDefault()?.Resources?.Split(new[] {","}, StringSplitOptions.RemoveEmptyEntries).ToList() ?? new List<string>();

      // Duplicate names are kept; each one becomes its own Resource.
      return Result<IList<Resource>>.Success(resources.Select(x => new Resource {Name = x}).ToList());
    }
    catch (Exception ex)
    {
      _logger.LogError("Failed to parse result returned from Automated Analytics.", ex);

      return Result<IList<Resource>>.Failure(ex);
    }
  }

  /// <inheritdoc />
  public async Task<Result<IMetricData>> GetResourceMetricDataAsync(string systemName,
                                                                     string groupName,
                                                                     string metricName,
                                                                     string resourceName,
                                                                     IInterval interval,
                                                                     long? intervalSize)
  {
    _logger.LogTrace($"Getting resource data for system '{systemName}', group '{groupName}', metric '{metricName}', and resource '{resourceName}'.");

    if (string.IsNullOrEmpty(systemName))
    {
      throw new ArgumentNullException(nameof(systemName));
    }

    if (string.IsNullOrEmpty(groupName))
    {
      throw new ArgumentNullException(nameof(groupName));
    }

    if (string.IsNullOrEmpty(metricName))
    {
      throw new ArgumentNullException(nameof(metricName));
    }

    if (string.IsNullOrEmpty(resourceName))
    {
      throw new ArgumentNullException(nameof(resourceName));
    }

    if (interval is null)
    {
      throw new ArgumentNullException(nameof(interval));
    }

    // As in GetMetricDataAsync, this always yields a comma-prefixed summary entry for slot {4}.
    var summaryType = GetIntervalSizeParameter(intervalSize);
    if (!string.IsNullOrEmpty(summaryType))
    {
      summaryType = $",{summaryType}";
    }

    //parameters: object, metricName, metricGroupName, interval, summaryType, resourceFilter, location (top or bottom), count
    const string requestFormat = "{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"Get System Data By Group\",\"inputs\":{{\"system\":\"{0}\",\"metric-name\":\"{1}\",\"metric-group\":\"{2}\",{3}{4},\"resource-filter\":\"{5}\",\"location\":\"top\",\"count\":\"999999999\"}}}}}}";
    // The escaped resource name goes into resource-filter. Location and count are fixed to top and
    // a very large count, so all rows for that resource are requested.
    var request = string.Format(requestFormat,
                                EscapeJson(systemName),
                                EscapeJson(metricName),
                                EscapeJson(groupName),
                                GetIntervalParameter(interval),
                                summaryType,
                                EscapeJson(resourceName));

    var result = await _service.SendAsync(request, _options.AnalyticRequestQueue);

    if (string.IsNullOrEmpty(result))
    {
      var error = $"Could not get resource data for resource '{resourceName}', metric '{metricName}', group '{groupName}', and system '{systemName}' from Automated Analytics.";
      _logger.LogDebug(error);

      return Result<IMetricData>.Failure(new Exception(error));
    }

    _logger.LogTrace("Value returned from Automated Analytics:");
    _logger.LogTrace(result);

    try
    {
      var jsonSerializerSettings = new Newtonsoft.Json.JsonSerializerSettings
                                   {
                                     FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal
                                   };
      // Decimal float handling keeps resource values exact, as with the other metric data.
      var response = await _serializer.DeserializeAsync<ResultResponse<MetricDataResult>>(result, jsonSerializerSettings);
      _logger.LogDebug($"Received resource data for system '{systemName}', group '{groupName}', metric '{metricName}', and resource '{resourceName}' from '{response.Host}'.");

      if (response.Logs.HasErrors)
      {
        _logger.LogError($"Automated Analytics logs have returned errors: {Environment.NewLine}{string.Join(Environment.NewLine, response.Logs.Errors)}");
      }

      if (!response.Succeeded)
      {
        _logger.LogError($"Error status '{response.Status}' received retrieving resource data for system '{systemName}', group '{groupName}', metric '{metricName}', and resource '{resourceName}' from '{response.Host}': {response.ErrorMessage}");

        return Result<IMetricData>.Failure(new Exception(response.ErrorMessage));
      }

      var dataType = response.Result.Metric.GetMetricType();

      // Only Resource-typed metrics are accepted; any other type comes back as a failure carrying
      // an InvalidOperationException, not as a throw.
      if (dataType != MetricType.Resource)
      {
        return Result<IMetricData>.Failure(new InvalidOperationException($"Metric '{metricName}' for group '{groupName}' is not a resource metric."));
      }

      // Rows are always parsed with the resource row model, which matches the type check above.
      var values   = (await _tableParser.ParseAsync<ResourceMetricDataValue>(response.Result))
          .Cast<IMetricDataValue>()
          .ToList();

      return Result<IMetricData>.Success(new MetricData
                                         {
                                           Name       = metricName,
                                           Type       = dataType,
                                           MetricName = response.Result.Name,
                                           Interval   = response.Result.Interval,
                                           Units      = response.Result.Units,
                                           Values     = values
                                         });
    }
    catch (Exception ex)
    {
      _logger.LogError("Failed to parse result returned from Automated Analytics.", ex);

      return Result<IMetricData>.Failure(ex);
    }
  }

  /// <inheritdoc />
  public async Task<Result<IList<MetricGroupAvailability>>> GetDataAvailabilityAsync(string systemName)
  {
    _logger.LogTrace("Getting data availability for system '" + systemName + "'.");

    if (string.IsNullOrEmpty(systemName))
    {
      throw new ArgumentNullException(nameof(systemName));
    }

    //parameters: system
    const string requestFormat = "{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"Data Availability\",\"inputs\":{{\"system\":\"{0}\"}}}}}}";
    var request = string.Format(requestFormat,
                                EscapeJson(systemName));

    // The reply to this request carries its data as an embedded JSON string rather than a table.
    var result = await _service.SendAsync(request, _options.AnalyticRequestQueue);

    if (string.IsNullOrEmpty(result))
    {
      var error = $"Could not get data availability for system '{systemName}' from Automated Analytics.";
      _logger.LogDebug(error);

      return Result<IList<MetricGroupAvailability>>.Failure(new Exception(error));
    }

    _logger.LogTrace("Value returned from Automated Analytics:");
    _logger.LogTrace(result);

    try
    {
      // This reply is deserialized with default settings, without the decimal float handling used
      // for metric data.
      var response = await _serializer.DeserializeAsync<ResultResponse<DataAvailabilityResponse>>(result);
      _logger.LogDebug($"Received data availability for system '{systemName}' from '{response.Host}'.");

      if (response.Logs.HasErrors)
      {
        _logger.LogError($"Automated Analytics logs have returned errors: {Environment.NewLine}{string.Join(Environment.NewLine, response.Logs.Errors)}");
      }

      if (!response.Succeeded)
      {
        _logger.LogError($"Error status '{response.Status}' received retrieving data availability for system '{systemName}' from '{response.Host}': {response.ErrorMessage}");

        return Result<IList<MetricGroupAvailability>>.Failure(new Exception(response.ErrorMessage));
      }

      // The payload's Body is itself a JSON string, so it is deserialized a second time into the
      // body model.
      var body = await _serializer.DeserializeAsync<DataAvailabilityBodyResponse>(response.Result.Body);

      // A missing Data list gives a successful result holding null rather than an empty list; a
      // null body throws here and is caught below.
      return Result<IList<MetricGroupAvailability>>.Success(body.Data?.ToList());
    }
    catch (Exception ex)
    {
      _logger.LogError("Failed to parse result returned from Automated Analytics.", ex);

      return Result<IList<MetricGroupAvailability>>.Failure(ex);
    }
  }

#endregion

#region Utility Methods

  /// <summary>
  /// Gets the interval parameter.
  /// </summary>
  /// <param name="interval">Interval to get parameter for.</param>
  /// <returns>Formatted parameter.</returns>
  protected string GetIntervalParameter(IInterval interval)
  {
    // A TimeInterval becomes an object of Unix epoch milliseconds; for example, a start one second
    // after the epoch is sent as "start":1000.
    if (interval is TimeInterval timeInterval)
    {
      return $"\"interval\":{{\"start\":{timeInterval.StartTime.ToUnixTimeMilliseconds()},\"end\":{timeInterval.EndTime.ToUnixTimeMilliseconds()}}}";
    }

    // A DefinedInterval is sent as a plain JSON string holding its escaped name, e.g.
    // "interval":"Last 24 Hours".
    if (interval is DefinedInterval definedInterval) //regular interval
    {
      return "\"interval\":\"" + EscapeJson(definedInterval.Name) + "\"";
    }

    // Any other implementation is rejected. This runs while the request is being built, before
    // anything is sent and outside the callers' try blocks, so the exception reaches the caller.
    var type = interval.GetType().Name;
    _logger.LogError("Unknown interval type '" + type + "'.");

    throw new NotSupportedException("Interval type '" + type + "' is not supported.");
  }

  /// <summary>
  /// Gets the interval size parameter.
  /// </summary>
  /// <param name="intervalSize">Interval size to get parameter for.</param>
  /// <param name="summaryType">Flag identifying the rollup type.</param>
  /// <returns>Formatted parameter.</returns>
  private static string GetIntervalSizeParameter(long? intervalSize, bool summaryType = false)
  {
    //type name for summary type uses "-type", not just "-"
    if (!summaryType)
    {
      // With the default flag, a null size still yields an entry with an empty summary value, and
      // a size of 300 yields "summary":"300".
      return intervalSize == null ? "\"summary\":\"\"" : $"\"summary\":\"{intervalSize}\"";
    }

    // With the flag set, a null size yields nothing at all, so the caller must add a separating
    // comma only when the result is non-empty.
    return intervalSize == null ? string.Empty : $"\"summary-type\":\"{intervalSize}\"";
  }

  /// <summary>
  /// Escapes a value for use inside a JSON string literal.
  /// </summary>
  /// <param name="value">Value to escape.</param>
  /// <returns>Escaped value without surrounding quotes.</returns>
  private static string EscapeJson(string value)
  {
    // Null is passed through unchanged; string.Format then renders a null argument as an empty
    // string.
    if (value is null)
    {
      return value;
    }

    // JsonConvert.ToString returns the value escaped and wrapped in double quotes: for a"b it
    // returns "a\"b". Removing the first and last character leaves a\"b, ready for a template that
    // supplies its own quotes.
    var quoted = Newtonsoft.Json.JsonConvert.ToString(value);

    return quoted.Substring(1, quoted.Length - 2);
  }

#endregion
}
