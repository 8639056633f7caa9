/*
 * Serves GET endpoints for the metrics of one group in one system: the list of metrics, one
 * metric's data, and that data limited to the top or bottom N. Each action checks model state,
 * turns route and query values into constraints through the shared model factory, fetches through
 * the metric service and shapes the response with the metrics model factory. Invalid model state
 * gives 400, a NotFoundException or a null data result gives 404, and any other exception gives
 * 500 through the base class. Every action carries both the class-level policy and its own
 * "ViewMetrics" policy.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.Attributes;
using Core.Exceptions;
using Metrics.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Shared.Api.Controllers.Query;
using Shared.Models.Metrics;
using Shared.Services.Constraints;

namespace Metrics.Api.Controllers
{
    [Authorize(Policy = "Metrics Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class MetricsController : Core.Api.Controllers.BaseApiController
    {
        private readonly IMetricService _metricService;
        /// <summary>
        /// Two factories share an interface name: the metrics one builds responses, and the shared
        /// one parses request values into service constraints.
        /// </summary>
        private readonly Metrics.Api.ViewModels.IModelFactory _modelFactory;
        private readonly Shared.Api.ViewModels.IModelFactory _sharedModelFactory;

        public MetricsController(IMetricService metricService, Metrics.Api.ViewModels.IModelFactory modelFactory, Shared.Api.ViewModels.IModelFactory sharedModelFactory, ILoggerFactory loggerFactory)
          : base(loggerFactory)
        {
            // Each dependency is checked here, so a missing registration fails at construction
            // rather than inside an action.
            _metricService = metricService ?? throw new ArgumentNullException(nameof (metricService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof (modelFactory));
            _sharedModelFactory = sharedModelFactory ?? throw new ArgumentNullException(nameof (sharedModelFactory));
            // Overrides the base Logger so entries carry this controller's category rather than a
            // generic one.
            Logger = loggerFactory.CreateLogger<MetricsController>();
        }

        /// <summary>
        /// Lists a group's metrics; systemId must match the guid route constraint, otherwise
        /// routing does not select this action at all.
        /// </summary>
        [Authorize(Policy = "ViewMetrics")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/Groups/{groupName}/[controller]", Name = "Metrics.GetMetrics")]
        [ProducesResponseType(typeof(Hal.ResourceCollection<Metrics.Api.ViewModels.Metrics.MetricViewModel>), 200)]
        [ProducesResponseType(typeof (Core.Api.ViewModels.ErrorViewModel), 404)]
        [ProducesResponseType(typeof (Core.Api.ViewModels.ErrorsViewModel), 500)]
        public async Task<IActionResult> GetForSystem(string systemId, [Sanitize] string groupName)
        {
            try
            {
                // When binding or validation of route and query values fails, nothing is fetched
                // and the model state errors are returned with 400.
                if (ModelState.IsValid)
                {
                    // Unlike the data actions there is no null check here, so whatever the service
                    // returns, including an empty list, goes to the factory and is answered with
                    // 200.
                    IList<Metrics.Models.Metric> allForMetricGroupAsync = await _metricService.GetAllForMetricGroupAsync(systemId, groupName);
                    return Ok(_modelFactory.Create(allForMetricGroupAsync, systemId, groupName));
                }
                return BadRequest("Provided parameters are not valid.", ModelState);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                // Any exception other than NotFoundException ends up here, and the message names
                // both the group and the system.
                return ServerError((string) $"Failed to get metrics for group '{groupName}' and system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Returns one metric's data over the interval given in the query parameters.
        /// </summary>
        [Authorize(Policy = "ViewMetrics")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/Groups/{groupName}/[controller]/{metricName}", Name = "Metrics.GetMetricByName")]
        [ProducesResponseType(typeof (Shared.Api.ViewModels.Metrics.MetricDataViewModel), 200)]
        [ProducesResponseType(typeof (Core.Api.ViewModels.ErrorViewModel), 404)]
        [ProducesResponseType(typeof (Core.Api.ViewModels.InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof (Core.Api.ViewModels.ErrorsViewModel), 500)]
        public async Task<IActionResult> GetForSystemByName(string systemId, [Sanitize] string groupName, [Sanitize] string metricName, GetMetricDataParameters parameters)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // Parsing runs inside the try, so an exception it throws is mapped by the same
                    // catch blocks as a service failure.
                    GetMetricDataConstraints constraints = _sharedModelFactory.Parse(systemId, groupName, metricName, parameters);
                    IMetricData metricDataAsync = await _metricService.GetMetricDataAsync(constraints);
                    // A null result is reported as 404, with the interval text from
                    // GetIntervalString so the caller can see which window was empty.
                    if (metricDataAsync == null)
                        return NotFound($"No data was found for metric '{metricName}', group '{groupName}', system '{systemId}', and interval[{GetIntervalString(parameters)}].");
                    return Ok(_modelFactory.Create(metricDataAsync, systemId, groupName, parameters));
                }
                return BadRequest("Provided parameters are not valid.", ModelState);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError((string) $"Failed to get data for metric '{metricName}', group '{groupName}', and system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Same as the single-metric action, but limited to the highest count entries; count must
        /// be an integer path segment to match the route at all.
        /// </summary>
        [Authorize(Policy = "ViewMetrics")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/Groups/{groupName}/[controller]/{metricName}/TopN/{count:int}", Name = "Metrics.GetTopNMetricByName")]
        [ProducesResponseType(typeof (Shared.Api.ViewModels.Metrics.MetricDataViewModel), 200)]
        [ProducesResponseType(typeof (Core.Api.ViewModels.ErrorViewModel), 404)]
        [ProducesResponseType(typeof (Core.Api.ViewModels.InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof (Core.Api.ViewModels.ErrorsViewModel), 500)]
        public async Task<IActionResult> GetTopNForSystemByName(string systemId, [Sanitize] string groupName, [Sanitize] string metricName, [Range(1, int.MaxValue)] int count, GetMetricDataParameters parameters)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // All three data actions call the same service method, so the constraints
                    // alone distinguish plain, top-N and bottom-N requests.
                    GetMetricDataConstraints constraints = _sharedModelFactory.ParseTopN(systemId, groupName, metricName, count, parameters);
                    IMetricData metricDataAsync = await _metricService.GetMetricDataAsync(constraints);
                    if (metricDataAsync == null)
                        return NotFound($"No data was found for metric '{metricName}', group '{groupName}', system '{systemId}', and interval[{GetIntervalString(parameters)}].");
                    // count is passed positionally, so it fills topN and leaves botN null.
                    return Ok(_modelFactory.Create(metricDataAsync, systemId, groupName, parameters, count));
                }
                return BadRequest("Provided parameters are not valid.", ModelState);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError((string) $"Failed to get top {count} data for metric '{metricName}', group '{groupName}', and system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Mirrors the top-N action for the lowest count entries.
        /// </summary>
        [Authorize(Policy = "ViewMetrics")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/Groups/{groupName}/[controller]/{metricName}/BottomN/{count:int}", Name = "Metrics.GetBottomNMetricByName")]
        [ProducesResponseType(typeof (Shared.Api.ViewModels.Metrics.MetricDataViewModel), 200)]
        [ProducesResponseType(typeof (Core.Api.ViewModels.ErrorViewModel), 404)]
        [ProducesResponseType(typeof (Core.Api.ViewModels.InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof (Core.Api.ViewModels.ErrorsViewModel), 500)]
        public async Task<IActionResult> GetBottomNForSystemByName(string systemId, [Sanitize] string groupName, [Sanitize] string metricName, [Range(1, int.MaxValue)] int count, GetMetricDataParameters parameters)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    GetMetricDataConstraints constraints = _sharedModelFactory.ParseBottomN(systemId, groupName, metricName, count, parameters);
                    IMetricData metricDataAsync = await _metricService.GetMetricDataAsync(constraints);
                    if (metricDataAsync == null)
                        return NotFound($"No data was found for metric '{metricName}', group '{groupName}', system '{systemId}', and interval[{GetIntervalString(parameters)}].");
                    // The named argument fills botN and leaves topN null; passing count
                    // positionally would turn this into a top-N response.
                    return Ok(_modelFactory.Create(metricDataAsync, systemId, groupName, parameters, botN: count));
                }
                return BadRequest("Provided parameters are not valid.", ModelState);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError((string) $"Failed to get bottom {count} data for metric '{metricName}', group '{groupName}', and system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Back takes precedence whenever it has a value; otherwise both times are printed, and a
        /// time that is null prints as empty quotes, for example "StartTime: '…', EndTime: ''".
        /// </summary>
        private string GetIntervalString(GetMetricDataParameters parameters)
        {
            return parameters.Back.HasValue ? $"Back: '{parameters.Back.Value}'" : $"StartTime: '{parameters.StartTime}', EndTime: '{parameters.EndTime}'";
        }

        /// <summary>
        /// Assigned once in the constructor and never changed afterwards.
        /// </summary>
        protected override ILogger Logger { get; }
    }
}
