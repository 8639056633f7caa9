/*
 * Requests analytics data over a message queue and turns the replies into predictor models: model
 * input, metric series, representative time periods, and discovered CPU, cloud instance and IO
 * hardware. Each public method validates its arguments, throwing on bad input, builds a JSON
 * request by string interpolation, sends it to the configured analytic request queue through
 * IMqService and awaits the reply text. An empty reply, or a response whose Succeeded flag is
 * false, becomes a failed Result rather than an exception. The same holds for parse errors in
 * every method except GetModelInputAsync. Successful replies are deserialized into a
 * ResultResponse wrapper, and for script requests the tabular result is turned into typed rows by
 * ITableResultParser before being mapped to the returned model.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Core;
using Core.Exceptions;
using Core.Extensions;
using Core.Serialization;
using Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MqConnector;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predictor.Configuration;
using Predictor.Models;
using Predictor.Models.Profile;
using Predictor.Services.Responses.Profile;
using Shared.Extensions;
using Shared.Models;
using Shared.Models.Metrics;
using Shared.Services.Constraints;
using Shared.Services.Responses;
using Shared.Services.Responses.ExecuteScript;
using Shared.Services.Responses.Parsers;
using Shared.Services.Responses.Table;
using Task = System.Threading.Tasks.Task;

namespace Predictor.Services
{
    public class AnalyticService : Shared.Services.AnalyticService, IAnalyticService
    {
        #region Fields

        /// <summary>
        /// Transport for every request: each method sends its JSON text through SendAsync and
        /// treats a null or empty reply as failure.
        /// </summary>
        private readonly IMqService _service;
        /// <summary>
        /// Read once from the snapshot at construction; supplies the request queue name, the
        /// model-input timeout in milliseconds and the default discovery interval name.
        /// </summary>
        private readonly PredictorOptions _options;
        /// <summary>
        /// Resolves a group, metric and type to the mapping whose Path is sent as the script's
        /// metric input.
        /// </summary>
        private readonly IMetricMappingService _mappingService;
        /// <summary>
        /// Converts the tabular result of a script response into lists of typed rows.
        /// </summary>
        private readonly ITableResultParser _tableParser;
        /// <summary>
        /// Deserializes reply text into ResultResponse wrappers.
        /// </summary>
        private readonly ISerializer _serializer;
        private readonly ILogger<AnalyticService> _logger;

        #endregion

        #region Constructor

        /// <summary>
        /// Each dependency is handed to the base class and also kept here; this body throws
        /// ArgumentNullException for any null argument, and also when the options accessor or
        /// logger factory yields null.
        /// </summary>
        public AnalyticService( IMqService service, IOptionsSnapshot<PredictorOptions> optionsAccessor, IMetricMappingService mappingService, ITableResultParser tableParser, ISerializer serializer,
            ILoggerFactory loggerFactory ) : base( service, optionsAccessor, tableParser, serializer, loggerFactory )
        {
            this._service = service ?? throw new ArgumentNullException( nameof(service) );
            // Value is read only here, so option changes made after this instance is created are
            // not seen by it.
            this._options = optionsAccessor?.Value ?? throw new ArgumentNullException( nameof(optionsAccessor) );
            this._mappingService = mappingService ?? throw new ArgumentNullException( nameof(mappingService) );
            this._tableParser = tableParser ?? throw new ArgumentNullException( nameof(tableParser) );
            this._serializer = serializer ?? throw new ArgumentNullException( nameof(serializer) );
            this._logger = loggerFactory?.CreateLogger<AnalyticService>() ?? throw new ArgumentNullException( nameof(loggerFactory) );
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fetches the model input for a system and returns the reply's Result object as JSON text.
        /// It sends a get-model-input request rather than a script and passes an explicit timeout.
        /// It has no try/catch, so a deserialization error reaches the caller as an exception
        /// instead of a failed Result.
        /// </summary>
        public async Task<Result<string>> GetModelInputAsync( string systemName, IInterval interval, string? workloadSetName = null )
        {
            if ( string.IsNullOrEmpty( systemName ) )
            {
                throw new ArgumentNullException( nameof(systemName) );
            }

            if ( interval == null )
            {
                throw new ArgumentNullException( nameof(interval) );
            }

            // Doubled braces in the interpolated string emit literal braces. JsonConvert.ToString
            // quotes and escapes the name, so a"b becomes "a\"b". The workload-set fragment brings
            // its own leading comma and is null when no set is given, which interpolates as
            // nothing; "ws1" appends ,"workloadSet":"ws1" inside requestParams.
            string message = $"{{\"request\":\"get-model-input\",\"requestParams\":{{\"system\":{JsonConvert.ToString( systemName )},{this.GetIntervalParameter( interval )}{this.GetWorkloadSetParameter( workloadSetName )}}}}}";
            // AnalyticModelInputTimeout is taken as milliseconds, so 30000 waits up to 30 seconds.
            string data = await this._service.SendAsync( message, this._options.AnalyticRequestQueue, TimeSpan.FromMilliseconds( this._options.AnalyticModelInputTimeout ) );
            // Null and empty replies are treated alike as failure.
            if ( string.IsNullOrEmpty( data ) )
            {
                this._logger.LogDebug( "Could not get model input from Automated Analytics." );

                return Result<string>.Failure( new Exception( "Could not get model input from Automated Analytics." ) );
            }

            // The result stays an untyped JObject because it is only passed on as text.
            ResultResponse<JObject> jsonResult = this._serializer.Deserialize<ResultResponse<JObject>>( data );
            this._logger.LogDebug( "Received model input for system '{SystemName}' from '{Host}'.", systemName, jsonResult.Host );
            this._logger.LogTrace( data );

            // The failure carries only the remote error message; Status and Host go to the log.
            if ( !jsonResult.Succeeded )
            {
                this._logger.LogError( $"Error status '{jsonResult.Status}' received retrieving model input for system '{systemName}' from '{jsonResult.Host}': {jsonResult.ErrorMessage}" );

                return Result<string>.Failure( new Exception( jsonResult.ErrorMessage ) );
            }

            // JObject.ToString() produces indented JSON text.
            return Result<string>.Success( jsonResult.Result.ToString() );
        }

        /// <summary>
        /// Fetches one metric's series for a system by running the Get System Data script with the
        /// metric path from the mapping service. The result is returned with the mapped metric's Id
        /// and name. A missing mapping fails with NotFoundException before any request is sent.
        /// </summary>
        public async Task<Result<MetricData>> GetMetricDataAsync( string systemName, string groupName, string metricName, MetricType type, IInterval interval, Int64? intervalSize )
        {
            // Logged before validation, so this trace entry appears even for calls that then
            // throw.
            this._logger.LogTrace( $"Getting metric data for system '{systemName}', group '{groupName}', and metric '{metricName}'." );

            if ( string.IsNullOrEmpty( systemName ) )
            {
                throw new ArgumentNullException( nameof(systemName) );
            }

            if ( string.IsNullOrEmpty( groupName ) )
            {
                throw new ArgumentNullException( nameof(groupName) );
            }

            if ( string.IsNullOrEmpty( metricName ) )
            {
                throw new ArgumentNullException( nameof(metricName) );
            }

            if ( interval == null )
            {
                throw new ArgumentNullException( nameof(interval) );
            }

            MetricMapping? mapping = await this._mappingService.FindMappingAsync( groupName, metricName, type );
            if ( mapping == null )
            {
                string message = $"Metric mapping for system '{systemName}', group '{groupName}', and metric '{metricName}' was not found.";
                this._logger.LogError( message );

                return Result<MetricData>.Failure( new NotFoundException( message ) );
            }

            // The size fragment is empty when intervalSize is null, and the comma is added only
            // when there is a fragment, so the JSON stays well formed either way; 3600 gives
            // ,"summary-type":"3600".
            string intervalSizeParameter = GetIntervalSizeParameter( intervalSize );
            if ( !string.IsNullOrEmpty( intervalSizeParameter ) )
            {
                intervalSizeParameter = "," + intervalSizeParameter;
            }

            // location "top" and count "0" are sent as fixed strings with every metric request,
            // after the interval and optional size fragments.
            string message1 =
                $"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"Get System Data\",\"inputs\":{{\"object\":{JsonConvert.ToString( systemName )},\"metric\":{JsonConvert.ToString( mapping.Path )},{this.GetIntervalParameter( interval ) + intervalSizeParameter},\"location\":\"top\",\"count\":\"0\"}}}}}}";
            // Sent without an explicit timeout, unlike the model-input request.
            string data = await this._service.SendAsync( message1, this._options.AnalyticRequestQueue );
            if ( string.IsNullOrEmpty( data ) )
            {
                string message = $"Could not get data for metric '{metricName}', type '{type}', and group '{groupName}' from Automated Analytics.";
                this._logger.LogDebug( message );

                return Result<MetricData>.Failure( new Exception( message ) );
            }

            this._logger.LogTrace( "Value returned from Automated Analytics:" );
            this._logger.LogTrace( data );

            try
            {
                // Floating-point values become double rather than decimal, and parsing uses the
                // invariant culture regardless of the host's locale.
                JsonSerializerSettings jsonSettings = new JsonSerializerSettings()
                {
                    FloatParseHandling = FloatParseHandling.Double,
                    Culture = CultureInfo.InvariantCulture
                };
                ResultResponse<MetricDataResult> response = await this._serializer.DeserializeAsync<ResultResponse<MetricDataResult>>( data, jsonSettings );
                this._logger.LogDebug( "Received metric data for system '{SystemName}', group '{GroupName}', and metric '{MetricName}' from '{Host}'.", systemName, groupName, metricName, response.Host );
                // Errors in the script logs are only logged; the outcome is still decided by
                // Succeeded below.
                if ( response.Logs.HasErrors )
                {
                    this._logger.LogError( $"Automated Analytics logs have returned errors: {Environment.NewLine}{string.Join( Environment.NewLine, response.Logs.Errors )}" );
                }

                if ( !response.Succeeded )
                {
                    this._logger.LogError(
                        $"Error status '{response.Status}' received retrieving data for metric '{metricName}', group '{groupName}' and system '{systemName}' from '{response.Host}': {response.ErrorMessage}" );

                    return Result<MetricData>.Failure( new Exception( response.ErrorMessage ) );
                }

                // Each row of the result table becomes a MetricDataValue.
                IList<MetricDataValue> items = await this._tableParser.ParseAsync<MetricDataValue>( response.Result );

                // Id and Name come from the mapped metric, while MetricName and Interval come from
                // the script's result.
                return Result<MetricData>.Success( new MetricData()
                {
                    Id = mapping.Metric.Id,
                    Name = mapping.Metric.Name.GetMetricName(),
                    MetricName = response.Result.Name,
                    Interval = response.Result.Interval,
                    Values = items.Cast<IMetricDataValue>().ToList()
                } );
            }
            catch ( Exception ex )
            {
                // Any exception while deserializing, parsing or mapping is returned as a failed
                // Result rather than thrown.
                this._logger.LogError( "Failed to parse result returned from Automated Analytics.", ex );

                return Result<MetricData>.Failure( ex );
            }
        }

        /// <summary>
        /// Runs the Select Representative Time script for a system and returns the first parsed
        /// row. An empty table yields a successful Result holding null, not a failure.
        /// </summary>
        public async Task<Result<DefaultTimePeriod>> GetDefaultTimePeriodAsync( string systemName, IInterval interval, Int64? intervalSize )
        {
            this._logger.LogTrace(
                $"Getting default time period for system '{systemName}', interval '{interval}', and interval size '{intervalSize}' from Automated Analytics." );

            if ( string.IsNullOrEmpty( systemName ) )
            {
                throw new ArgumentNullException( nameof(systemName) );
            }

            if ( interval == null )
            {
                throw new ArgumentNullException( nameof(interval) );
            }

            // Same optional size fragment and comma rule as in GetMetricDataAsync.
            string intervalSizeParameter = GetIntervalSizeParameter( intervalSize );
            if ( !string.IsNullOrEmpty( intervalSizeParameter ) )
            {
                intervalSizeParameter = "," + intervalSizeParameter;
            }

            // Unlike the metric request, inputs carry only the object, interval and optional size
            // fields.
            string message =
                $"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"Select Representative Time\",\"inputs\":{{\"object\":{JsonConvert.ToString( systemName )},{this.GetIntervalParameter( interval ) + intervalSizeParameter}}}}}}}";
            string data = await this._service.SendAsync( message, this._options.AnalyticRequestQueue );
            if ( string.IsNullOrEmpty( data ) )
            {
                this._logger.LogDebug( "Could not get default time period from Automated Analytics." );

                return Result<DefaultTimePeriod>.Failure( new Exception( "Could not get default time period from Automated Analytics." ) );
            }

            this._logger.LogTrace( "Value returned from Automated Analytics:" );
            this._logger.LogTrace( data );

            try
            {
                // Deserialized with the serializer's default settings, not the double and
                // invariant-culture settings used for metric data.
                ResultResponse<TableDataResult> result = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>( data );
                this._logger.LogDebug( $"Received default time period from '{result.Host}'." );
                if ( result.Logs.HasErrors )
                {
                    this._logger.LogError( $"Automated Analytics logs have returned errors: {Environment.NewLine}{string.Join( Environment.NewLine, result.Logs.Errors )}" );
                }

                if ( !result.Succeeded )
                {
                    this._logger.LogError(
                        $"Error status '{result.Status}' received retrieving default time period from '{result.Host}': {result.ErrorMessage}" );

                    return Result<DefaultTimePeriod>.Failure( new Exception( result.ErrorMessage ) );
                }

                // Rows after the first are ignored.
                return Result<DefaultTimePeriod>.Success( ( await this._tableParser.ParseAsync<DefaultTimePeriod>( result.Result ) ).FirstOrDefault() );
            }
            catch ( Exception ex )
            {
                this._logger.LogError( "Failed to parse result returned from Automated Analytics.", ex );

                return Result<DefaultTimePeriod>.Failure( ex );
            }
        }

        /// <summary>
        /// Same flow as GetDefaultTimePeriodAsync, but runs the By Group script and sends the group
        /// name under the group input instead of a system object.
        /// </summary>
        public async Task<Result<DefaultTimePeriod>> GetDefaultTimePeriodForGroupAsync( string groupName, IInterval interval, Int64? intervalSize )
        {
            this._logger.LogTrace(
                $"Getting default time period for group '{groupName}', interval '{interval}', and interval size '{intervalSize}' from Automated Analytics." );

            if ( string.IsNullOrEmpty( groupName ) )
            {
                throw new ArgumentNullException( nameof(groupName) );
            }

            if ( interval == null )
            {
                throw new ArgumentNullException( nameof(interval) );
            }

            string intervalSizeParameter = GetIntervalSizeParameter( intervalSize );
            if ( !string.IsNullOrEmpty( intervalSizeParameter ) )
            {
                intervalSizeParameter = "," + intervalSizeParameter;
            }

            // The group name is escaped with JsonConvert.ToString, as the system names are
            // elsewhere.
            string message =
                $"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"Select Representative Time By Group\",\"inputs\":{{\"group\":{JsonConvert.ToString( groupName )},{this.GetIntervalParameter( interval ) + intervalSizeParameter}}}}}}}";
            string data = await this._service.SendAsync( message, this._options.AnalyticRequestQueue );
            if ( string.IsNullOrEmpty( data ) )
            {
                this._logger.LogDebug( "Could not get default time period from Automated Analytics." );

                return Result<DefaultTimePeriod>.Failure( new Exception( "Could not get default time period from Automated Analytics." ) );
            }

            this._logger.LogTrace( "Value returned from Automated Analytics:" );
            this._logger.LogTrace( data );

            try
            {
                ResultResponse<TableDataResult> result = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>( data );
                this._logger.LogDebug( $"Received default time period from '{result.Host}'." );
                if ( result.Logs.HasErrors )
                {
                    this._logger.LogError( $"Automated Analytics logs have returned errors: {Environment.NewLine}{string.Join( Environment.NewLine, result.Logs.Errors )}" );
                }

                if ( !result.Succeeded )
                {
                    this._logger.LogError(
                        $"Error status '{result.Status}' received retrieving default time period from '{result.Host}': {result.ErrorMessage}" );

                    return Result<DefaultTimePeriod>.Failure( new Exception( result.ErrorMessage ) );
                }

                // Returns only the first row, or a successful null when the table is empty.
                return Result<DefaultTimePeriod>.Success( ( await this._tableParser.ParseAsync<DefaultTimePeriod>( result.Result ) ).FirstOrDefault() );
            }
            catch ( Exception ex )
            {
                this._logger.LogError( "Failed to parse result returned from Automated Analytics.", ex );

                return Result<DefaultTimePeriod>.Failure( ex );
            }
        }

        /// <summary>
        /// Builds the summary-type fragment without a leading comma, writing the number as a quoted
        /// string; 900 gives "summary-type":"900". Null yields an empty string so callers can leave
        /// out the comma.
        /// </summary>
        private static string GetIntervalSizeParameter( long? intervalSize )
        {
            if ( intervalSize != null )
            {
                return $"\"summary-type\":\"{intervalSize}\"";
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the workloadSet fragment with its own leading comma, or null for a null or empty
        /// name, which vanishes when interpolated.
        /// </summary>
        private string? GetWorkloadSetParameter( string? workloadSetName )
        {
            if ( string.IsNullOrEmpty( workloadSetName ) )
            {
                return null;
            }

            return @",""workloadSet"":" + JsonConvert.ToString( workloadSetName );
        }

        /// <summary>
        /// Discovers the CPU profile for a system with the Discover CPU Types script and reduces it
        /// to one DiscoveredCpu. When no interval is given, a DefinedInterval named by
        /// AnalyticDiscoverInterval is used. An empty result is a success holding null.
        /// </summary>
        public async Task<Result<DiscoveredCpu>> GetSystemProfileCpuAsync( string systemName, IInterval? interval = null )
        {
            this._logger.LogTrace( $"Getting cpu profile for system '{systemName}' and interval '{interval}' from Automated Analytics." );

            if ( string.IsNullOrEmpty( systemName ) )
            {
                throw new ArgumentNullException( nameof(systemName) );
            }

            if ( interval == null )
            {
                interval = new DefinedInterval()
                {
                    Name = this._options.AnalyticDiscoverInterval
                };
            }

            string message =
                $"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"Discover CPU Types\",\"inputs\":{{\"object\":{JsonConvert.ToString( systemName )},{this.GetIntervalParameter( interval )}}}}}}}";
            string data = await _service.SendAsync( message, this._options.AnalyticRequestQueue );
            if ( string.IsNullOrEmpty( data ) )
            {
                string message2 = "Could not get cpu profile for system '" + systemName + "' from Automated Analytics.";
                this._logger.LogDebug( message2 );

                return Result<DiscoveredCpu>.Failure( new Exception( message2 ) );
            }

            this._logger.LogTrace( "Value returned from Automated Analytics:" );
            this._logger.LogTrace( data );

            try
            {
                ResultResponse<TableDataResult> result = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>( data );
                this._logger.LogDebug( "Received default time period from '" + result.Host + "'." );
                if ( result.Logs.HasErrors )
                {
                    this._logger.LogError( $"Automated Analytics logs have returned errors: {Environment.NewLine}{string.Join( Environment.NewLine, result.Logs.Errors )}" );
                }

                if ( !result.Succeeded )
                {
                    this._logger.LogError( $"Error status '{result.Status}' received getting cpu profile from '{result.Host}': {result.ErrorMessage}" );

                    return Result<DiscoveredCpu>.Failure( new Exception( result.ErrorMessage ) );
                }

                IList<CpuResult> items = await _tableParser.ParseAsync<CpuResult>( result.Result );
                // Several rows are only logged here; the row actually used is chosen below.
                if ( items.Count > 1 )
                {
                    this._logger.LogDebug(
                        $"Automated Analytics returned more than cpu profile for system '{systemName}' and interval '{interval}'.  Using first profile." );
                }

                // The row with the latest Time is used; rows with a null Time sort last in
                // descending order.
                CpuResult? item = items.OrderByDescending( x => x.Time ).FirstOrDefault();
                if ( item == null )
                {
                    return Result<DiscoveredCpu>.Success( null );
                }

                // The TryParse result is ignored, so text that is not an integer after the MHz
                // trim leaves speed at 0 instead of failing.
                int.TryParse( item.Speed.TrimEnd( "MHz", StringComparison.OrdinalIgnoreCase ), out int speed );

                // TotalCores multiplies Cores by Chips, so 8 and 2 give 16. Threads is 2 only when
                // Multithreading equals Enabled ignoring case; any other value, including null,
                // gives 1.
                return Result<DiscoveredCpu>.Success( new DiscoveredCpu()
                {
                    Model = item.Model,
                    TotalCores = (item.Cores * item.Chips),
                    Type = item.Type,
                    Threads = "Enabled".Equals( item.Multithreading, StringComparison.OrdinalIgnoreCase ) ? 2 : 1,
                    MHz = speed
                } );
            }
            catch ( Exception ex )
            {
                this._logger.LogError( "Failed to parse result returned from Automated Analytics.", ex );

                return Result<DiscoveredCpu>.Failure( ex );
            }
        }

        /// <summary>
        /// Looks up the cloud instance type of a system. IsAzureCloudSystem picks the Azure or
        /// Amazon properties script, which is sent without inputs, and the returned rows are
        /// matched to the system by name here.
        /// </summary>
        public async Task<Result<DiscoveredInstance>> GetSystemProfileInstanceAsync( Shared.Models.System system )
        {
            // Uses ?. because this runs before the null check.
            this._logger.LogTrace( "Getting instance profile for system '" + system?.Name + "' from Automated Analytics." );
            if ( system == null )
            {
                throw new ArgumentNullException( nameof(system) );
            }

            if ( string.IsNullOrEmpty( system.Name ) )
            {
                // A missing name throws with the parameter name given as system.Name.
                throw new ArgumentNullException( "system.Name" );
            }

            string view = system.IsAzureCloudSystem()
                ? "Azure Properties"
                : "Amazon Properties";
            // Built by concatenation; view is one of two fixed strings without quotes, so no
            // escaping is needed.
            string message = "{\"request\":\"execute-script\",\"requestParams\":{\"category\":\"DAS Retrieval Scripts\",\"view\":\"" + view + "\"}}";
            string data = await this._service.SendAsync( message, this._options.AnalyticRequestQueue );
            if ( string.IsNullOrEmpty( data ) )
            {
                string message2 = "Could not get instance profile for system '" + system.Name + "' from Automated Analytics.";
                this._logger.LogDebug( message2 );

                return Result<DiscoveredInstance>.Failure( new Exception( message2 ) );
            }

            this._logger.LogTrace( "Value returned from Automated Analytics:" );
            this._logger.LogTrace( data );

            try
            {
                ResultResponse<TableDataResult> result = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>( data );
                this._logger.LogDebug( "Received default time period from '" + result.Host + "'." );
                if ( result.Logs.HasErrors )
                {
                    this._logger.LogError( $"Automated Analytics logs have returned errors: {Environment.NewLine}{string.Join( Environment.NewLine, result.Logs.Errors )}" );
                }

                if ( !result.Succeeded )
                {
                    this._logger.LogError( $"Error status '{result.Status}' received getting instance profile from '{result.Host}': {result.ErrorMessage}" );

                    return Result<DiscoveredInstance>.Failure( new Exception( result.ErrorMessage ) );
                }

                IList<InstanceResult> items = await _tableParser.ParseAsync<InstanceResult>( result.Result );
                // The name match ignores case; the first matching row wins, and no match gives a
                // successful null.
                InstanceResult? item = items.FirstOrDefault( x => system.Name.Equals( x.Name, StringComparison.OrdinalIgnoreCase ) );
                if ( item == null )
                {
                    return Result<DiscoveredInstance>.Success( null );
                }

                // Only the instance Type is carried over.
                return Result<DiscoveredInstance>.Success( new DiscoveredInstance()
                {
                    Type = item.Type,
                } );
            }
            catch ( Exception ex )
            {
                this._logger.LogError( "Failed to parse result returned from Automated Analytics.", ex );

                return Result<DiscoveredInstance>.Failure( ex );
            }
        }

        /// <summary>
        /// Discovers storage controllers and their disks for a system from the Discover IO Types
        /// script, using the same default interval rule as the CPU lookup. Only rows from the
        /// newest snapshot are used, and an empty table gives an empty list rather than null.
        /// </summary>
        public async Task<Result<IList<DiscoveredController>>> GetSystemProfileIoAsync( string systemName, IInterval? interval = null )
        {
            this._logger.LogTrace( $"Getting io profile for system '{systemName}' and interval '{interval}' from Automated Analytics." );

            if ( string.IsNullOrEmpty( systemName ) )
            {
                throw new ArgumentNullException( nameof(systemName) );
            }

            if ( interval == null )
            {
                interval = new DefinedInterval()
                {
                    Name = this._options.AnalyticDiscoverInterval
                };
            }

            string message =
                $"{{\"request\":\"execute-script\",\"requestParams\":{{\"category\":\"DAS Retrieval Scripts\",\"view\":\"Discover IO Types\",\"inputs\":{{\"object\":{JsonConvert.ToString( systemName )},{this.GetIntervalParameter( interval )}}}}}}}";
            string data = await _service.SendAsync( message, this._options.AnalyticRequestQueue );
            if ( string.IsNullOrEmpty( data ) )
            {
                string message2 = "Could not get io profile for system '" + systemName + "' from Automated Analytics.";
                this._logger.LogDebug( message2 );

                return Result<IList<DiscoveredController>>.Failure( new Exception( message2 ) );
            }

            this._logger.LogTrace( "Value returned from Automated Analytics:" );
            this._logger.LogTrace( data );

            try
            {
                ResultResponse<TableDataResult> result = await this._serializer.DeserializeAsync<ResultResponse<TableDataResult>>( data );
                this._logger.LogDebug( "Received default time period from '" + result.Host + "'." );
                if ( result.Logs.HasErrors )
                {
                    this._logger.LogError( $"Automated Analytics logs have returned errors: {Environment.NewLine}{string.Join( Environment.NewLine, result.Logs.Errors )}" );
                }

                if ( !result.Succeeded )
                {
                    this._logger.LogError( $"Error status '{result.Status}' received getting controller profile from '{result.Host}': {result.ErrorMessage}" );

                    return Result<IList<DiscoveredController>>.Failure( new Exception( result.ErrorMessage ) );
                }

                IList<IoResult> items = await this._tableParser.ParseAsync<IoResult>( result.Result );
                // Rows are grouped by Time and the newest group is kept, so older snapshots are
                // dropped; a null-Time group is picked only when no row has a Time.
                IGrouping<DateTimeOffset?, IoResult>? item = items.GroupBy( x => x.Time ).OrderByDescending( x => x.Key ).FirstOrDefault();
                if ( item == null )
                {
                    return Result<IList<DiscoveredController>>.Success( new List<DiscoveredController>() );
                }

                // Type is compared lower-cased, so Controller and CONTROLLER both match; rows of
                // any other type are ignored.
                List<IoResult> controllers = item.Where( x => x.Type.ToLowerInvariant() == "controller" ).ToList();
                List<IoResult> foundDisks = item.Where( x => x.Type.ToLowerInvariant() == "disk" ).ToList();

                // With controllers present, each controller lists the disks whose Path equals its
                // Name exactly, and disks naming no listed controller are left out. Without
                // controllers, one controller is made per distinct disk Path, with null Product
                // and Vendor; disks a and b on p0 and c on p1 give controllers p0 (a, b) and p1
                // (c).
                return Result<IList<DiscoveredController>>.Success( controllers.Any()
                    ? item.Where( x => x.Type.ToLowerInvariant() == "controller" )
                        .Select( x => new DiscoveredController()
                        {
                            IoName = x.Name,
                            Product = x.Product,
                            Vendor = x.Vendor,
                            Disks = foundDisks.Where( d => d.Path == x.Name ).Select( d => new DiscoveredDisk()
                            {
                                IoName = d.Name,
                                Product = d.Product,
                                Vendor = d.Vendor
                            } ).ToList()
                        } ).ToList()
                    : foundDisks.Select( x => x.Path ).Distinct().Select( x => new DiscoveredController()
                    {
                        IoName = x,
                        Product = null,
                        Vendor = null,
                        Disks = foundDisks.Where( d => d.Path == x ).Select( d => new DiscoveredDisk()
                        {
                            IoName = d.Name,
                            Product = d.Product,
                            Vendor = d.Vendor
                        } ).ToList()
                    } ).ToList() );
            }
            catch ( Exception ex )
            {
                // As in the other script methods, any exception inside the try becomes a failed
                // Result carrying that exception.
                this._logger.LogError( "Failed to parse result returned from Automated Analytics.", ex );

                return Result<IList<DiscoveredController>>.Failure( ex );
            }
        }

        #endregion
    }
}
