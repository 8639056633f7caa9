/*
 * Sends analytics requests to a message queue and turns the replies into typed results: KPI
 * thresholds and logs, efficiency and health pages, pricing rows, chargeback and reclamation
 * figures. Each public method builds a JSON execute-script request by hand, naming a view and
 * quoting every input as a string, and awaits SendAsync on the configured request queue. A null or
 * empty reply becomes a failed Result. Otherwise the reply is deserialized into a response
 * envelope whose Succeeded flag decides the outcome, and the table in it is parsed into rows.
 * Paged methods then combine those rows with figures from the paged parser.
 */
namespace Hre.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Core;
    using Core.Extensions;
    using Core.Paging;
    using Core.Serialization;
    using Extensions;
    using Microsoft.Extensions.Options;
    using Models;
    using Models.Reclamation;
    using Shared.Services.Responses;
    using Shared.Services.Responses.ExecuteScript;
    using Shared.Services.Responses.Parsers;
    using Shared.Services.Responses.Table;

    /// <summary>
    /// Every public method catches errors from deserializing and parsing and returns Result.Failure
    /// for them. An exception thrown by SendAsync happens before each try block, so it reaches the
    /// caller unchanged.
    /// </summary>
    public class AnalyticService : IAnalyticService
	{
		/// <summary>
		/// Takes a request string and a queue name and returns the reply text. Every method here
		/// treats a null or empty reply as "no answer".
		/// </summary>
		private readonly MqConnector.IMqService _service;
		/// <summary>
		/// Options read once in the constructor. Only AnalyticRequestQueue is used, and every
		/// request goes to that queue.
		/// </summary>
		private readonly Configuration.HreOptions _options;
		/// <summary>
		/// Turns the TableDataResult in a reply into a list of typed rows. Every method except
		/// PassthroughAsync calls it.
		/// </summary>
		private readonly ITableResultParser _tableParser;
		/// <summary>
		/// Supplies Total, PageSize and PageNumber for the paged methods, from the table name and
		/// the requested page values.
		/// </summary>
		private readonly IAnalyticServicePagedResultParser _pagedParser;
		/// <summary>
		/// Deserializes the reply envelope asynchronously. In the health method it also
		/// deserializes the nested value arrays synchronously.
		/// </summary>
		private readonly ISerializer _serializer;
		private readonly Microsoft.Extensions.Logging.ILogger<AnalyticService> _logger;
		
		/// <summary>
		/// All six dependencies are required. A null for any of them throws ArgumentNullException
		/// here instead of failing later on first use.
		/// </summary>
		public AnalyticService(MqConnector.IMqService service, Microsoft.Extensions.Options.IOptionsSnapshot<Configuration.HreOptions> optionsAccessor, ITableResultParser tableParser, IAnalyticServicePagedResultParser pagedParser, ISerializer serializer, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
		{
			this._service = service ?? throw new ArgumentNullException(nameof(service));
			// Value is read once, so option changes after construction are not seen by this
			// instance.
			this._options = optionsAccessor?.Value ?? throw new ArgumentNullException(nameof(optionsAccessor));
            this._tableParser = tableParser ?? throw new ArgumentNullException(nameof(tableParser));
            this._pagedParser = pagedParser ?? throw new ArgumentNullException(nameof(pagedParser));
            this._serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            // A null factory and a factory that returns a null logger both end in the same
            // ArgumentNullException.
            this._logger = loggerFactory?.CreateLogger<AnalyticService>() ?? throw new ArgumentNullException(nameof(loggerFactory));
		}

        /// <summary>
        /// Takes no inputs and returns every threshold row the view produces, with no paging.
        /// </summary>
        public async Task<Result<IList<Threshold>>> GetThresholdsAsync()
        {
            this._logger.LogTrace("Getting KPI thresholds.");

            // Fixed request with no inputs, so nothing needs escaping.
            var request1 = "{\"request\":\"execute-script\",\"requestParams\":{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Get Thresholds\"}}";

            // SendAsync sits outside the try block, so a transport exception propagates to the
            // caller instead of becoming a failed Result.
            var response1 = await this._service.SendAsync(request1, this._options.AnalyticRequestQueue);
            // An empty string is treated the same as null: a failure with a fixed message, logged
            // only at Debug level.
            if (string.IsNullOrEmpty(response1))
            {
                var error = $"Could not get KPI thresholds.";
                this._logger.LogDebug(error);
                return Result<IList<Threshold>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response1);
            // From here on, any exception from deserializing or parsing the reply becomes a failed
            // Result carrying that exception.
            try
            {
                // Decimal float handling keeps JSON numbers such as 0.1 exact instead of reading
                // them as double. The invariant culture fixes the number and date formats whatever
                // the server locale is.
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                // The reply is an envelope carrying Host, Status, Logs, Succeeded, ErrorMessage
                // and the Result table. The table is only read after the Succeeded check.
                var response = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response1, settings);
                this._logger.LogDebug($"Received KPI thresholds from '{response.Host}'.");
                // Errors logged by the remote script are written to the log but do not fail the
                // call. Only Succeeded decides.
                if (response.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, response.Logs.Errors));
                }

                // A reply that says it did not succeed becomes a failure whose exception message
                // is the remote ErrorMessage.
                if (!response.Succeeded)
                {
                    this._logger.LogError($"Error status '{response.Status}' received retrieving KPI thresholds from '{response.Host}': {response.ErrorMessage}");
                    return Result<IList<Threshold>>.Failure(new Exception(response.ErrorMessage));
                }

                // The parsed rows are returned as they are, with no filtering or paging.
                var result1 = await this._tableParser.ParseAsync<Threshold>(response.Result);
                return Result<IList<Threshold>>.Success(result1);
            }
            catch (Exception ex)
            {
                // Catches parse failures, including a null Logs or Result in the envelope, which
                // would throw when dereferenced above.
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<IList<Threshold>>.Failure(ex);
            }
        }

        /// <summary>
        /// The group name and a numeric time are sent as view inputs, and the matching log rows are
        /// returned without paging.
        /// </summary>
        public async Task<Result<IList<Responses.KpiGroupLog>>> GetLogsForGroupAsync(string group, long time)
        {
            this._logger.LogTrace($"Getting KPI logs for group '{group}' and time '{time}'.");

            // Unlike the other failures, a null or empty group throws instead of returning a
            // failed Result. The trace log above has already run by then.
            if (string.IsNullOrEmpty(group))
            {
                throw new ArgumentNullException(nameof(group));
            }

            // The group is escaped so that quotes or backslashes in it cannot break the hand-built
            // JSON. The time is written as a quoted decimal number, for example "1700" for 1700.
            var request1 = $"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Get Logs By Group\",\"inputs\":{{\"group\":\"{EscapeJson(group)}\",\"time\":\"{time}\"}}}}}}";

            // Same queue and empty-reply handling as the other requests. Only the view and inputs
            // differ.
            var response1 = await this._service.SendAsync(request1, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response1))
            {
                var error = $"Could not get KPI logs.";
                this._logger.LogDebug(error);
                return Result<IList<Responses.KpiGroupLog>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response1);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                // Deserialized with the same decimal, invariant-culture settings as every other
                // table reply.
                var response = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response1, settings);
                this._logger.LogDebug($"Received KPI thresholds from '{response.Host}'.");
                if (response.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, response.Logs.Errors));
                }

                // A remote failure is logged with its status and host and returned as a failed
                // Result.
                if (!response.Succeeded)
                {
                    this._logger.LogError($"Error status '{response.Status}' received retrieving KPI logs from '{response.Host}': {response.ErrorMessage}");
                    return Result<IList<Responses.KpiGroupLog>>.Failure(new Exception(response.ErrorMessage));
                }

                // Each table row becomes a KpiGroupLog through the shared table parser.
                var result1 = await this._tableParser.ParseAsync<Responses.KpiGroupLog>(response.Result);
                return Result<IList<Responses.KpiGroupLog>>.Success(result1);
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<IList<Responses.KpiGroupLog>>.Failure(ex);
            }
        }

        /// <summary>
        /// displayFilter may be null, which means no efficiency mode filter. The free-text filter
        /// and the paging values are passed through to the view.
        /// </summary>
        public async Task<Result<IPagedList<GroupEfficiency>>> GetGroupsEfficiencyAsync(EfficiencyMode? displayFilter, string filter, int pageNumber, int pageSize)
        {
            // A null display filter is logged as "both", but it is sent to the engine as an empty
            // string.
            this._logger.LogTrace($"Getting KPI systems efficiency for groups with display filter '{displayFilter?.ToString() ?? "both" }', filter '{filter}', page '{pageNumber}' and pageSize '{pageSize}'.");

            // The enum is sent by its ToString name, for example the member name of the chosen
            // EfficiencyMode. A null filter text becomes "" through EscapeJson. The page values
            // are sent as quoted integers.
            var request = $"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Get Efficiency Results By Group\",\"inputs\":{{\"display-filter\":\"{displayFilter?.ToString() ?? string.Empty}\",\"filter\":\"{EscapeJson(filter)}\",\"page-number\":\"{pageNumber}\",\"page-size\":\"{pageSize}\"}}}}}}";

            var response = await this._service.SendAsync(request, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response))
            {
                var error = $"Could not get KPI efficiency for groups.";
                this._logger.LogDebug(error);
                return Result<IPagedList<GroupEfficiency>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                // The envelope is named result here, and its table is result.Result.
                var result = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response, settings);
                this._logger.LogDebug($"Received KPI group efficiency from '{result.Host}'.");
                if (result.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
                }

                if (!result.Succeeded)
                {
                    this._logger.LogError($"Error status '{result.Status}' received retrieving KPI group efficiency from '{result.Host}': {result.ErrorMessage}");
                    return Result<IPagedList<GroupEfficiency>>.Failure(new Exception(result.ErrorMessage));
                }

                // The engine is asked for one page, so the parsed rows should already be that
                // page.
                var groups = await this._tableParser.ParseAsync<GroupEfficiency>(result.Result);
                // Gets the paging figures from the table name, the requested page and size, and
                // the number of rows actually received.
                var paging = this._pagedParser.Parse(result.Result.Name, pageNumber, pageSize, groups.Count);

                // Keeps at most PageSize rows, with no Skip, because the rows are taken to be the
                // requested page. Example: 20 rows received, parser PageSize 20 and Total 57 gives
                // 20 items and a total of max(57, 20) = 57. If the parser reports a Total of 0,
                // the total becomes 20, so the total never drops below the row count.
                return Result<IPagedList<GroupEfficiency>>.Success(new PagedList<GroupEfficiency>(groups.Take(paging.PageSize), Math.Max(paging.Total, groups.Count), paging.PageSize, paging.PageNumber));
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<IPagedList<GroupEfficiency>>.Failure(ex);
            }
        }

        /// <summary>
        /// Same as the group efficiency query, but limited to the systems of one group.
        /// </summary>
        public async Task<Result<IPagedList<SystemEfficiency>>> GetSystemsEfficiencyAsync(string group, EfficiencyMode? displayFilter, string filter, int pageNumber, int pageSize)
        {
            this._logger.LogTrace($"Getting KPI systems efficiency for group '{group}', display filter '{displayFilter?.ToString() ?? "both" }', filter '{filter}', page '{pageNumber}' and pageSize '{pageSize}'.");

            // The group goes in under group-name, escaped. A null group is sent as an empty
            // string, because this method does not check it.
            var request = $"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Get Efficiency Results By System\",\"inputs\":{{\"group-name\":\"{EscapeJson(group)}\",\"display-filter\":\"{displayFilter?.ToString() ?? string.Empty}\",\"filter\":\"{EscapeJson(filter)}\",\"page-number\":\"{pageNumber}\",\"page-size\":\"{pageSize}\"}}}}}}";

            var response = await this._service.SendAsync(request, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response))
            {
                var error = $"Could not get KPI efficiency for systems.";
                this._logger.LogDebug(error);
                return Result<IPagedList<SystemEfficiency>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                var result = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response, settings);
                this._logger.LogDebug($"Received KPI system efficiency from '{result.Host}'.");
                if (result.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
                }

                if (!result.Succeeded)
                {
                    this._logger.LogError($"Error status '{result.Status}' received retrieving KPI system efficiency from '{result.Host}': {result.ErrorMessage}");
                    return Result<IPagedList<SystemEfficiency>>.Failure(new Exception(result.ErrorMessage));
                }

                // Rows become SystemEfficiency items through the shared table parser.
                var systems = await this._tableParser.ParseAsync<SystemEfficiency>(result.Result);
                // The received row count is passed so the paging figures can take it into account.
                var paging = this._pagedParser.Parse(result.Result.Name, pageNumber, pageSize, systems.Count);

                // Same trimming rule as the group efficiency method: Take(PageSize) and a total of
                // at least the number of rows received.
                return Result<IPagedList<SystemEfficiency>>.Success(new PagedList<SystemEfficiency>(systems.Take(paging.PageSize), Math.Max(paging.Total, systems.Count), paging.PageSize, paging.PageNumber));
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<IPagedList<SystemEfficiency>>.Failure(ex);
            }
        }

        /// <summary>
        /// displayFilter is a set of health types. Null or empty means no health filter.
        /// </summary>
        public async Task<Result<IPagedList<GroupHealth>>> GetGroupsHealthAsync(ICollection<HealthType> displayFilter, string filter, int pageNumber, int pageSize)
        {
            // Logs the raw enum names joined by commas. The request uses the ToEnumValue form from
            // GetHealthDisplayFilter, which can differ from these names.
            this._logger.LogTrace($"Getting KPI systems health for groups with display filter '{(displayFilter == null ? string.Empty : string.Join(",", displayFilter.ToArray()))}', filter '{filter}', page '{pageNumber}' and pageSize '{pageSize}'.");

            // The display filter text is built by GetHealthDisplayFilter, which gives an empty
            // string for a null or empty collection.
            var request = $"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Get Results By Group\",\"inputs\":{{\"display-filter\":\"{this.GetHealthDisplayFilter(displayFilter)}\",\"filter\":\"{EscapeJson(filter)}\",\"page-number\":\"{pageNumber}\",\"page-size\":\"{pageSize}\"}}}}}}";

            var response = await this._service.SendAsync(request, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response))
            {
                var error = $"Could not get KPI health for groups.";
                this._logger.LogDebug(error);
                return Result<IPagedList<GroupHealth>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                var result = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response, settings);
                this._logger.LogDebug($"Received KPI group health from '{result.Host}'.");
                if (result.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
                }

                if (!result.Succeeded)
                {
                    this._logger.LogError($"Error status '{result.Status}' received retrieving KPI group health from '{result.Host}': {result.ErrorMessage}");
                    return Result<IPagedList<GroupHealth>>.Failure(new Exception(result.ErrorMessage));
                }

                // Rows become GroupHealth items through the shared table parser.
                var groups = await this._tableParser.ParseAsync<GroupHealth>(result.Result);
                // The paging figures are computed from the received row count, as in the
                // efficiency methods.
                var paging = this._pagedParser.Parse(result.Result.Name, pageNumber, pageSize, groups.Count);

                // Unlike the other paged methods, this one skips earlier pages locally. Example:
                // 25 rows, PageNumber 2, PageSize 10 gives Skip(10).Take(10), which is rows 11 to
                // 20. Page 3 gives Skip(20), which is 5 rows. A PageNumber of 0 gives a negative
                // Skip, which LINQ treats as skipping nothing.
                return Result<IPagedList<GroupHealth>>.Success(new PagedList<GroupHealth>(groups.Skip((paging.PageNumber - 1) * paging.PageSize).Take(paging.PageSize), Math.Max(paging.Total, groups.Count), paging.PageSize, paging.PageNumber));
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<IPagedList<GroupHealth>>.Failure(ex);
            }
        }

        /// <summary>
        /// Returns a KpiPagedSystemResult instead of a PagedList, with each system's Values rebuilt
        /// from its ValuesString according to its health Type.
        /// </summary>
        public async Task<Result<Responses.KpiPagedSystemResult<Responses.KpiSystemHealth>>> GetSystemsHealthAsync(string group, ICollection<HealthType> displayFilter, string filter, int pageNumber, int pageSize)
        {
            this._logger.LogTrace($"Getting KPI systems health for group '{group}', display filter '{(displayFilter == null ? string.Empty : string.Join(",", displayFilter.ToArray()))}', filter '{filter}', page '{pageNumber}' and pageSize '{pageSize}'.");

            // The group, display filter and free-text filter go in as group-name, display-filter
            // and filter. Only the group and the filter text are escaped.
            var request = $"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Get Results By System\",\"inputs\":{{\"group-name\":\"{EscapeJson(group)}\",\"display-filter\":\"{this.GetHealthDisplayFilter(displayFilter)}\",\"filter\":\"{EscapeJson(filter)}\",\"page-number\":\"{pageNumber}\",\"page-size\":\"{pageSize}\"}}}}}}";

            var response = await this._service.SendAsync(request, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response))
            {
                var error = $"Could not get KPI health for systems.";
                this._logger.LogDebug(error);
                return Result<Responses.KpiPagedSystemResult<Responses.KpiSystemHealth>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                var result = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response, settings);
                this._logger.LogDebug($"Received KPI system health from '{result.Host}'.");
                if (result.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
                }

                if (!result.Succeeded)
                {
                    this._logger.LogError($"Error status '{result.Status}' received retrieving KPI system health from '{result.Host}': {result.ErrorMessage}");
                    return Result<Responses.KpiPagedSystemResult<Responses.KpiSystemHealth>>.Failure(new Exception(result.ErrorMessage));
                }

                // Since we're serializing the values in an internal array, we need to fix it up here.
                var systems = await this._tableParser.ParseAsync<Responses.KpiSystemHealth>(result.Result);
                // Changes each parsed system in place. The same list objects are then returned as
                // Values.
                foreach (var system in systems)
                {
                    // Types other than the three handled here keep whatever Values the table
                    // parser produced.
                    switch (system.Type)
                    {
                        // For unhealthy systems, ValuesString is a JSON array of [date, value]
                        // string pairs.
                        case HealthType.Unhealthy:
                            try
                            {
                                // A pair such as ["1700000000000", "12.5"] becomes a HealthValue
                                // dated 1700000000000 ms after the Unix epoch, with Value 12.5.
                                system.Values = this._serializer.Deserialize<string[][]>(system.ValuesString).Select(x =>
                                {
                                    // Any entry without exactly two elements is logged and turned
                                    // into null, and the Where below drops it. The other entries
                                    // are still kept.
                                    if (x.Length != 2)
                                    {
                                        this._logger.LogDebug($"Value '{x}' for system '{system.System}' and group '{system.Group}' has invalid format.  Skipping....");
                                        return null;
                                    }

                                    // An anonymous pair that holds the raw strings until they are
                                    // parsed in the next Select.
                                    return new { Date = x[0], Value = x[1] };

                                }).Where(x => x != null).Select(x =>
                                {
                                    // If the date does not parse, date stays 0, so the value is
                                    // dated at the Unix epoch (1970-01-01) instead of being
                                    // dropped.
                                    _ = long.TryParse(x.Date, global::System.Globalization.NumberStyles.Any, global::System.Globalization.CultureInfo.InvariantCulture, out var date);
                                    // An unparsable value gives a null Value but still keeps its
                                    // date.
                                    return new HealthValue
                                    {
                                        Date = DateTimeOffset.FromUnixTimeMilliseconds(date),
                                        Value = decimal.TryParse(x.Value, global::System.Globalization.NumberStyles.Float, global::System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : null
                                    };
                                }).ToList<IHealthValue>();
                            }
                            catch (Newtonsoft.Json.JsonReaderException ex)
                            {
                                // Malformed JSON only clears this system's Values. Other
                                // exceptions from this block, such as a null entry inside the
                                // array, go to the outer catch and fail the whole call.
                                this._logger.LogDebug($"Values '{system.ValuesString}' for system '{system.System}' and group '{system.Group}' has invalid json format.  Skipping....", ex);
                                // With Values null, callers see the system without details, the
                                // same as an Ok system.
                                system.Values = null;
                            }
                            break;
                        // For at-risk systems, ValuesString is a plain comma-separated list, one
                        // value per month.
                        case HealthType.AtRisk:
                            // The position gives the month, starting at 1. Example: "1.5,,3" gives
                            // month 1 = 1.5, month 2 = null and month 3 = 3. A null ValuesString
                            // throws here, and the outer catch returns that as a failed Result.
                            system.Values = system.ValuesString.Split(',').Select((x, i) => new RiskValue
                            {
                                Month = i + 1,
                                Value = decimal.TryParse(x, global::System.Globalization.NumberStyles.Float, global::System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : null
                            }).ToList<IHealthValue>();
                            break;
                        // Healthy systems carry no detail values.
                        case HealthType.Ok:
                            system.Values = null;
                            break;
                    }
                }

                // Unlike the other paged calls, no row count is passed here. The parser's Total is
                // used directly, without Math.Max against the rows.
                var paging = this._pagedParser.Parse(result.Result.Name, pageNumber, pageSize);

                // All parsed systems are returned without Take or Skip, so the page holds whatever
                // the engine sent.
                return Result<Responses.KpiPagedSystemResult<Responses.KpiSystemHealth>>.Success(new Responses.KpiPagedSystemResult<Responses.KpiSystemHealth>
                {
                    Total = paging.Total,
                    PageSize = paging.PageSize,
                    PageNumber = paging.PageNumber,
                    Values = systems
                });
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<Responses.KpiPagedSystemResult<Responses.KpiSystemHealth>>.Failure(ex);
            }
        }

        /// <summary>
        /// Reads every predefined instance pricing row, without inputs or paging.
        /// </summary>
        public async Task<Result<IList<InstancePricing>>> GetInstancePricingAsync()
        {
            this._logger.LogTrace("Getting Instance Pricing.");

            // Fixed request with no inputs.
            var request1 = "{\"request\":\"execute-script\",\"requestParams\":{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Custom Pricing Predefined Get\"}}";

            var response1 = await this._service.SendAsync(request1, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response1))
            {
                var error = $"Could not get Instance Pricing.";
                this._logger.LogDebug(error);
                return Result<IList<InstancePricing>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response1);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                var response = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response1, settings);
                this._logger.LogDebug($"Received Instance Pricing from '{response.Host}'.");
                if (response.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, response.Logs.Errors));
                }

                if (!response.Succeeded)
                {
                    this._logger.LogError($"Error status '{response.Status}' received retrieving Instance Pricing from '{response.Host}': {response.ErrorMessage}");
                    return Result<IList<InstancePricing>>.Failure(new Exception(response.ErrorMessage));
                }

                // The reply table is parsed into InstancePricing rows and returned whole.
                var result1 = await this._tableParser.ParseAsync<InstancePricing>(response.Result);
                return Result<IList<InstancePricing>>.Success(result1);
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<IList<InstancePricing>>.Failure(ex);
            }
        }

        /// <summary>
        /// The remote view does the change and replies with a pricing table. The rows parsed from
        /// that reply are returned, not the model that was passed in.
        /// </summary>
        public async Task<Result<IList<InstancePricing>>> UpdateInstancePricingAsync(InstancePricing model)
        {
            this._logger.LogTrace("Update Instance Pricing.");

            // Update sends the Id so the engine can find the row; Add below sends every field
            // except Id. Only Label is escaped. Numbers and booleans are formatted by string
            // interpolation in the invariant culture and quoted.
            var request1 = FormattableString.Invariant($"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Custom Pricing Predefined Update\",\"inputs\":{{\"Id\":\"{model.Id}\",\"Label\":\"{EscapeJson(model.Label)}\",\"Provider Type\":\"{model.CustomProviderType}\",\"Cpu Number\":\"{model.CPUNumber}\",\"Memory Number\":\"{model.MemoryNumber}\",\"Price\":\"{model.Price}\",\"Available\":\"{model.Available}\"}}}}}}");

            // Sent to the same request queue as the read calls. A null or empty reply means the
            // update cannot be confirmed and becomes a failure.
            var response1 = await this._service.SendAsync(request1, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response1))
            {
                var error = $"Could not update Instance Pricing.";
                this._logger.LogDebug(error);
                return Result<IList<InstancePricing>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response1);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                var response = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response1, settings);
                this._logger.LogDebug($"Received Instance Pricing from '{response.Host}'.");
                if (response.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, response.Logs.Errors));
                }

                if (!response.Succeeded)
                {
                    this._logger.LogError($"Error status '{response.Status}' received updating Instance Pricing from '{response.Host}': {response.ErrorMessage}");
                    return Result<IList<InstancePricing>>.Failure(new Exception(response.ErrorMessage));
                }

                // The returned rows are whatever table the update view replies with.
                var result1 = await this._tableParser.ParseAsync<InstancePricing>(response.Result);
                return Result<IList<InstancePricing>>.Success(result1);
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<IList<InstancePricing>>.Failure(ex);
            }
        }

        /// <summary>
        /// Creates a pricing row from the model and returns the rows in the reply table.
        /// </summary>
        public async Task<Result<IList<InstancePricing>>> AddInstancePricingAsync(InstancePricing model)
        {
            this._logger.LogTrace("Add Instance Pricing.");

            // A null Label is sent as an empty string, because EscapeJson maps null to "". The
            // other fields are formatted in the invariant culture, so a Price of 1.5 is sent as
            // "1.5" whatever the server locale is.
            var request1 = FormattableString.Invariant($"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Custom Pricing Predefined Add\",\"inputs\":{{\"Label\":\"{EscapeJson(model.Label)}\",\"Provider Type\":\"{model.CustomProviderType}\",\"Cpu Number\":\"{model.CPUNumber}\",\"Memory Number\":\"{model.MemoryNumber}\",\"Price\":\"{model.Price}\",\"Available\":\"{model.Available}\"}}}}}}");

            var response1 = await this._service.SendAsync(request1, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response1))
            {
                var error = $"Could not add Instance Pricing.";
                this._logger.LogDebug(error);
                return Result<IList<InstancePricing>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response1);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                var response = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response1, settings);
                this._logger.LogDebug($"Received Instance Pricing from '{response.Host}'.");
                if (response.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, response.Logs.Errors));
                }

                if (!response.Succeeded)
                {
                    this._logger.LogError($"Error status '{response.Status}' received adding Instance Pricing from '{response.Host}': {response.ErrorMessage}");
                    return Result<IList<InstancePricing>>.Failure(new Exception(response.ErrorMessage));
                }

                var result1 = await this._tableParser.ParseAsync<InstancePricing>(response.Result);
                return Result<IList<InstancePricing>>.Success(result1);
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<IList<InstancePricing>>.Failure(ex);
            }
        }

        /// <summary>
        /// Only the model's Id is used. The rest of the model is ignored.
        /// </summary>
        public async Task<Result<IList<InstancePricing>>> DeleteInstancePricingAsync(InstancePricing model)
        {
            this._logger.LogTrace("Delete Instance Pricing.");

            // The Id is interpolated without FormattableString.Invariant or escaping and sent as a
            // quoted string.
            var request1 = $"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Custom Pricing Predefined Delete\",\"inputs\":{{\"Id\":\"{model.Id}\"}}}}}}";

            var response1 = await this._service.SendAsync(request1, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response1))
            {
                var error = $"Could not delete Instance Pricing.";
                this._logger.LogDebug(error);
                return Result<IList<InstancePricing>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response1);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                var response = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response1, settings);
                this._logger.LogDebug($"Received Instance Pricing from '{response.Host}'.");
                if (response.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, response.Logs.Errors));
                }

                if (!response.Succeeded)
                {
                    this._logger.LogError($"Error status '{response.Status}' received deleting Instance Pricing from '{response.Host}': {response.ErrorMessage}");
                    return Result<IList<InstancePricing>>.Failure(new Exception(response.ErrorMessage));
                }

                // The rows from the delete view's reply are returned as InstancePricing items.
                var result1 = await this._tableParser.ParseAsync<InstancePricing>(response.Result);
                return Result<IList<InstancePricing>>.Success(result1);
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<IList<InstancePricing>>.Failure(ex);
            }
        }

        /// <summary>
        /// Reads the default pricing rows, without inputs or paging.
        /// </summary>
        public async Task<Result<IList<DefaultPricing>>> GetDefaultPricingAsync()
        {
            this._logger.LogTrace("Getting Default Pricing.");

            // Fixed request with no inputs.
            var request1 = "{\"request\":\"execute-script\",\"requestParams\":{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Custom Pricing Undefined Get\"}}";

            var response1 = await this._service.SendAsync(request1, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response1))
            {
                var error = $"Could not get Default Pricing.";
                this._logger.LogDebug(error);
                return Result<IList<DefaultPricing>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response1);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                var response = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response1, settings);
                this._logger.LogDebug($"Received Default Pricing from '{response.Host}'.");
                if (response.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, response.Logs.Errors));
                }

                if (!response.Succeeded)
                {
                    this._logger.LogError($"Error status '{response.Status}' received retrieving Default Pricing from '{response.Host}': {response.ErrorMessage}");
                    return Result<IList<DefaultPricing>>.Failure(new Exception(response.ErrorMessage));
                }

                var result1 = await this._tableParser.ParseAsync<DefaultPricing>(response.Result);
                return Result<IList<DefaultPricing>>.Success(result1);
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<IList<DefaultPricing>>.Failure(ex);
            }
        }

        /// <summary>
        /// Sends the label, provider type and per-CPU and per-memory-GB prices, then returns the
        /// rows in the reply.
        /// </summary>
        public async Task<Result<IList<DefaultPricing>>> UpdateDefaultPricingAsync(DefaultPricing model)
        {
            this._logger.LogTrace("Update Default Pricing.");

            // No Id is sent. Only Label is escaped, and the two prices are formatted in the
            // invariant culture inside quotes.
            var request1 = FormattableString.Invariant($"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Custom Pricing Undefined Update\",\"inputs\":{{\"Label\":\"{EscapeJson(model.Label)}\",\"Provider Type\":\"{model.CustomProviderType}\",\"PricePerCPU\":\"{model.PricePerCPU}\",\"PricePerMemoryGB\":\"{model.PricePerMemoryGB}\"}}}}}}");

            var response1 = await this._service.SendAsync(request1, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response1))
            {
                var error = $"Could not update Default Pricing.";
                this._logger.LogDebug(error);
                return Result<IList<DefaultPricing>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response1);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                var response = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response1, settings);
                this._logger.LogDebug($"Received Default Pricing from '{response.Host}'.");
                if (response.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, response.Logs.Errors));
                }

                if (!response.Succeeded)
                {
                    this._logger.LogError($"Error status '{response.Status}' received updating Default Pricing from '{response.Host}': {response.ErrorMessage}");
                    return Result<IList<DefaultPricing>>.Failure(new Exception(response.ErrorMessage));
                }

                // The reply table is parsed into DefaultPricing rows.
                var result1 = await this._tableParser.ParseAsync<DefaultPricing>(response.Result);
                return Result<IList<DefaultPricing>>.Success(result1);
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<IList<DefaultPricing>>.Failure(ex);
            }
        }

        #region ChargeBack

        /// <summary>
        /// Builds the display-filter input for the two health queries.
        /// </summary>
        private string GetHealthDisplayFilter(ICollection<HealthType> filter)
        {
            // Null and empty both give "", so the request carries an empty display-filter.
            if (filter == null || !filter.Any())
            {
                return string.Empty;
            }

            // Each health type is turned into its ToEnumValue text and the texts are joined with
            // commas, with no trailing comma. One type gives its text alone.
            return string.Join(",", filter.Select(x => x.ToEnumValue()));
        }

        /// <summary>
        /// Returns the JSON-escaped body of a string, without surrounding quotes, so it can be
        /// placed inside the hand-written quotes of a request.
        /// </summary>
        private static string EscapeJson(string value)
        {
            // Null and empty both become "", so a missing optional input is sent as an empty
            // string.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // JsonConvert.ToString returns the value as a full JSON string literal, quotes
            // included. Example: a"b becomes "a\"b", which is 6 characters.
            var quoted = Newtonsoft.Json.JsonConvert.ToString(value);
            // Removes the first and last characters, which are the quotes. In the example,
            // Substring(1, 4) leaves a\"b.
            return quoted.Substring(1, quoted.Length - 2);
        }

        /// <summary>
        /// Sends the caller's request text to the queue as it is and returns the raw reply, with no
        /// envelope check or parsing.
        /// </summary>
        public async Task<Result<string>> PassthroughAsync(string request)
        {
            // An empty request throws ArgumentNullException, the same as a null one.
            if (string.IsNullOrEmpty(request))
            {
                throw new ArgumentNullException(nameof(request));
            }

            // No try block here, so any exception from SendAsync reaches the caller.
            var response = await this._service.SendAsync(request, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response))
            {
                this._logger.LogDebug($"No response returned from request.");
                return Result<string>.Failure(new Exception("No response from Automated Analytics."));
            }

            // The reply is returned even if it describes a remote error, because no status check
            // is made.
            return Result<string>.Success(response);
        }

        /// <summary>
        /// Only paging values are sent. The engine returns one page of chargeback rows per group.
        /// </summary>
        public async Task<Result<IPagedList<Models.GroupChargeBack>>> GetChargeBackByGroupAsync(int pageNumber, int pageSize)
        {
            this._logger.LogTrace($"Getting chargeback by group with page '{pageNumber}' and pageSize '{pageSize}'.");

            // The page number and size are sent as quoted integers, with no other inputs.
            var request = $"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Get Chargeback Results By Group\",\"inputs\":{{\"page-number\":\"{pageNumber}\",\"page-size\":\"{pageSize}\"}}}}}}";

            var response = await this._service.SendAsync(request, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response))
            {
                var error = $"Could not get chargeback by group.";
                this._logger.LogDebug(error);
                return Result<IPagedList<Models.GroupChargeBack>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                var result = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response, settings);
                this._logger.LogDebug($"Received chargeback results by group from '{result.Host}'.");
                if (result.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
                }

                if (!result.Succeeded)
                {
                    this._logger.LogError($"Error status '{result.Status}' received retrieving chargeback results by group from '{result.Host}': {result.ErrorMessage}");
                    return Result<IPagedList<Models.GroupChargeBack>>.Failure(new Exception(result.ErrorMessage));
                }

                var groups = await this._tableParser.ParseAsync<Models.GroupChargeBack>(result.Result);
                // The paging figures take the received row count into account, as in the
                // efficiency methods.
                var paging = this._pagedParser.Parse(result.Result.Name, pageNumber, pageSize, groups.Count);

                // Rows beyond PageSize are dropped, and the total is at least the number of rows
                // received.
                return Result<IPagedList<Models.GroupChargeBack>>.Success(new PagedList<Models.GroupChargeBack>(groups.Take(paging.PageSize), Math.Max(paging.Total, groups.Count), paging.PageSize, paging.PageNumber));
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<IPagedList<Models.GroupChargeBack>>.Failure(ex);
            }
        }

        /// <summary>
        /// One page of chargeback rows for the systems of a single group.
        /// </summary>
        public async Task<Result<IPagedList<Models.SystemChargeBack>>> GetChargeBackBySystemAsync(string group, int pageNumber, int pageSize)
        {
            this._logger.LogTrace($"Getting chargeback by system with group '{group}', page '{pageNumber}' and pageSize '{pageSize}'.");

            // The group travels under the cost-center input name, not group-name as in the health,
            // efficiency and reclamation system queries.
            var request = $"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Get Chargeback Results By System\",\"inputs\":{{\"cost-center\":\"{EscapeJson(group)}\",\"page-number\":\"{pageNumber}\",\"page-size\":\"{pageSize}\"}}}}}}";

            var response = await this._service.SendAsync(request, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response))
            {
                var error = $"Could not get chargeback by system.";
                this._logger.LogDebug(error);
                return Result<IPagedList<Models.SystemChargeBack>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                var result = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response, settings);
                this._logger.LogDebug($"Received chargeback results by system from '{result.Host}'.");
                if (result.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
                }

                if (!result.Succeeded)
                {
                    this._logger.LogError($"Error status '{result.Status}' received retrieving chargeback results by system from '{result.Host}': {result.ErrorMessage}");
                    return Result<IPagedList<Models.SystemChargeBack>>.Failure(new Exception(result.ErrorMessage));
                }

                var systems = await this._tableParser.ParseAsync<Models.SystemChargeBack>(result.Result);
                // Paging is worked out from the table name, the request values and the received
                // row count.
                var paging = this._pagedParser.Parse(result.Result.Name, pageNumber, pageSize, systems.Count);

                return Result<IPagedList<Models.SystemChargeBack>>.Success(new PagedList<Models.SystemChargeBack>(systems.Take(paging.PageSize), Math.Max(paging.Total, systems.Count), paging.PageSize, paging.PageNumber));
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<IPagedList<Models.SystemChargeBack>>.Failure(ex);
            }
        }

        /// <summary>
        /// Returns the topN summary rows and fills in a missing Time.
        /// </summary>
        public async Task<Result<IList<Models.GroupChargeBack>>> GetChargeBackSummaryAsync(int topN)
        {
            this._logger.LogTrace($"Getting chargeback summary results for topN '{topN}'.");

            // topN is sent as a quoted integer. No range check is made, so 0 or a negative value
            // goes to the engine unchanged.
            var request = $"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Get Chargeback Results Summary\",\"inputs\":{{\"top\":\"{topN}\"}}}}}}";

            var response = await this._service.SendAsync(request, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response))
            {
                var error = $"Could not get chargeback results summary.";
                this._logger.LogDebug(error);
                return Result<IList<Models.GroupChargeBack>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                var result = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response, settings);
                this._logger.LogDebug($"Received chargeback results summmary from '{result.Host}'.");
                if (result.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
                }

                if (!result.Succeeded)
                {
                    this._logger.LogError($"Error status '{result.Status}' received retrieving chargeback results summary from '{result.Host}': {result.ErrorMessage}");
                    return Result<IList<Models.GroupChargeBack>>.Failure(new Exception(result.ErrorMessage));
                }

                var group = await this._tableParser.ParseAsync<Models.GroupChargeBack>(result.Result);
                // Changes the parsed rows in place before returning them.
                foreach (var item in group)
                {
                    // default is DateTimeOffset.MinValue, meaning the row had no time value.
                    if (item.Time == default)
                    {
                        // A missing time is replaced with the local current time when the reply is
                        // processed, so rows without a time show when they were fetched.
                        item.Time = DateTimeOffset.Now;
                    }
                }

                return Result<IList<Models.GroupChargeBack>>.Success(group);
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<IList<Models.GroupChargeBack>>.Failure(ex);
            }
        }

        #endregion

        #region Reclamation

        /// <summary>
        /// One page of reclamation rows per group. Only paging values are sent.
        /// </summary>
        public async Task<Result<IPagedList<ReclamationByGroup>>> GetReclamationByGroupAsync(int pageNumber, int pageSize)
        {
            this._logger.LogTrace($"Getting reclamation by group with page '{pageNumber}' and pageSize '{pageSize}'.");

            var request = $"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Get Reclamation Results By Group\",\"inputs\":{{\"page-number\":\"{pageNumber}\",\"page-size\":\"{pageSize}\"}}}}}}";

            var response = await this._service.SendAsync(request, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response))
            {
                var error = $"Could not get reclamation by group.";
                this._logger.LogDebug(error);
                return Result<IPagedList<ReclamationByGroup>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                var result = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response, settings);
                this._logger.LogDebug($"Received reclamation by group from '{result.Host}'.");
                if (result.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
                }

                if (!result.Succeeded)
                {
                    this._logger.LogError($"Error status '{result.Status}' received retrieving reclamation by group from '{result.Host}': {result.ErrorMessage}");
                    return Result<IPagedList<ReclamationByGroup>>.Failure(new Exception(result.ErrorMessage));
                }

                var groups = await this._tableParser.ParseAsync<ReclamationByGroup>(result.Result);
                // The paging figures are based on the received row count, the same as the other
                // paged methods.
                var paging = this._pagedParser.Parse(result.Result.Name, pageNumber, pageSize, groups.Count);

                // Trimmed to PageSize with Take only, and the total is at least the row count.
                return Result<IPagedList<ReclamationByGroup>>.Success(new PagedList<ReclamationByGroup>(groups.Take(paging.PageSize), Math.Max(paging.Total, groups.Count), paging.PageSize, paging.PageNumber));
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<IPagedList<ReclamationByGroup>>.Failure(ex);
            }
        }

        /// <summary>
        /// One page of reclamation rows for the systems in one group.
        /// </summary>
        public async Task<Result<IPagedList<ReclamationBySystem>>> GetReclamationBySystemAsync(string group, int pageNumber, int pageSize)
        {
            this._logger.LogTrace($"Getting reclamation by system with group '{group}', page '{pageNumber}' and pageSize '{pageSize}'.");

            // The group is escaped and sent as group-name. A null group becomes an empty string.
            var request = $"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Get Reclamation Results By System\",\"inputs\":{{\"group-name\":\"{EscapeJson(group)}\",\"page-number\":\"{pageNumber}\",\"page-size\":\"{pageSize}\"}}}}}}";

            var response = await this._service.SendAsync(request, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response))
            {
                var error = $"Could not get reclamation by system.";
                this._logger.LogDebug(error);
                return Result<IPagedList<ReclamationBySystem>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                var result = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response, settings);
                this._logger.LogDebug($"Received reclamation by system from '{result.Host}'.");
                if (result.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
                }

                if (!result.Succeeded)
                {
                    this._logger.LogError($"Error status '{result.Status}' received retrieving reclamation by system from '{result.Host}': {result.ErrorMessage}");
                    return Result<IPagedList<ReclamationBySystem>>.Failure(new Exception(result.ErrorMessage));
                }

                var systems = await this._tableParser.ParseAsync<ReclamationBySystem>(result.Result);
                // The paging figures come from the table name, the request values and the number
                // of rows received.
                var paging = this._pagedParser.Parse(result.Result.Name, pageNumber, pageSize, systems.Count);

                return Result<IPagedList<ReclamationBySystem>>.Success(new PagedList<ReclamationBySystem>(systems.Take(paging.PageSize), Math.Max(paging.Total, systems.Count), paging.PageSize, paging.PageNumber));
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<IPagedList<ReclamationBySystem>>.Failure(ex);
            }
        }

        /// <summary>
        /// Returns the rows of the top reclamation view for the requested count, without paging.
        /// </summary>
        public async Task<Result<IList<ReclamationByTopn>>> GetReclamationByTopnAsync(int topN)
        {
            this._logger.LogTrace($"Getting reclamation by topN '{topN}'.");

            // topN is sent as a quoted integer, with no range check.
            var request = $"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Get Reclamation Results By Top\",\"inputs\":{{\"top\":\"{topN}\"}}}}}}";

            var response = await this._service.SendAsync(request, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response))
            {
                var error = $"Could not get reclamation by topN.";
                this._logger.LogDebug(error);
                return Result<IList<ReclamationByTopn>>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                var result = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response, settings);
                this._logger.LogDebug($"Received reclamation by topN from '{result.Host}'.");
                if (result.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
                }

                if (!result.Succeeded)
                {
                    this._logger.LogError($"Error status '{result.Status}' received retrieving reclamation by topN from '{result.Host}': {result.ErrorMessage}");
                    return Result<IList<ReclamationByTopn>>.Failure(new Exception(result.ErrorMessage));
                }

                // Rows are returned as parsed, with no extra trimming to topN.
                var topn = await this._tableParser.ParseAsync<ReclamationByTopn>(result.Result);

                return Result<IList<ReclamationByTopn>>.Success(topn);
            }
            catch (Exception ex)
            {
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<IList<ReclamationByTopn>>.Failure(ex);
            }
        }

        /// <summary>
        /// Returns only the first row of the total reclamation view.
        /// </summary>
        public async Task<Result<ReclamationByTotal>> GetReclamationByTotaAsync()
        {
            this._logger.LogTrace($"Getting reclamation by total.");

            // Fixed request with no inputs.
            var request = "{\"request\":\"execute-script\",\"requestParams\":{\"category\":\"DAS Retrieval Scripts\",\"view\":\"KPI Get Reclamation Results By Total\"}}";

            var response = await this._service.SendAsync(request, this._options.AnalyticRequestQueue);
            if (string.IsNullOrEmpty(response))
            {
                var error = $"Could not get reclamation by total.";
                this._logger.LogDebug(error);
                return Result<ReclamationByTotal>.Failure(new Exception(error));
            }

            this._logger.LogTrace($"Value returned from Automated Analytics:");
            this._logger.LogTrace(response);
            try
            {
                var settings = new Newtonsoft.Json.JsonSerializerSettings
                {
                    FloatParseHandling = Newtonsoft.Json.FloatParseHandling.Decimal,
                    Culture = global::System.Globalization.CultureInfo.InvariantCulture
                };
                var result = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>(response, settings);
                this._logger.LogDebug($"Received reclamation by total from '{result.Host}'.");
                if (result.Logs.HasErrors)
                {
                    this._logger.LogError("Automated Analytics logs have returned errors: " + Environment.NewLine + string.Join(Environment.NewLine, result.Logs.Errors));
                }

                if (!result.Succeeded)
                {
                    this._logger.LogError($"Error status '{result.Status}' received retrieving reclamation by total from '{result.Host}': {result.ErrorMessage}");
                    return Result<ReclamationByTotal>.Failure(new Exception(result.ErrorMessage));
                }

                // Parsed as a list, although only one element is used.
                var items = await this._tableParser.ParseAsync<ReclamationByTotal>(result.Result);

                // Any rows after the first are ignored. An empty table makes ElementAt(0) throw
                // ArgumentOutOfRangeException, which the catch below returns as a failed Result.
                return Result<ReclamationByTotal>.Success(items.ElementAt(0));
            }
            catch (Exception ex)
            {
                // Also receives the empty-table case from ElementAt above, so "Failed to parse"
                // can mean that no total row was returned.
                this._logger.LogError("Failed to parse result returned from Automated Analytics.", ex);
                return Result<ReclamationByTotal>.Failure(ex);
            }
        }

        #endregion
    }
}
