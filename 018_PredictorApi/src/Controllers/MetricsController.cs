/*
 * Serves metric lists and metric data for a system group, and metric lists for a group within a
 * prediction job. System-level lists and data come from the metric service, and job-level lists
 * come from the prediction service. Data requests turn route values and query parameters into
 * constraints through the shared model factory, fetch data with them, and answer 404 when nothing
 * comes back. Each action checks the model state first, maps NotFoundException to 404 with its
 * message, and turns other exceptions into server errors. A low-priority route answers leftover
 * job metric lookups with 404.
 */
using System;
using System.Threading.Tasks;
using Hal;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Attributes;
using Core.Exceptions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Predictor.Api.ViewModels;
using Predictor.Models;
using Predictor.Services;
using Shared.Api.Controllers.Query;
using Swashbuckle.AspNetCore.Annotations;

namespace Predictor.Api.Controllers
{
    [Authorize(Policy = "Plans Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class MetricsController : BaseApiController
    {
        private readonly IPredictionService _predictionService;
        private readonly IMetricService _metricService;
        private readonly IModelFactory _modelFactory;
        /// <summary>
        /// Two factory interfaces share the name IModelFactory. This one is written out in full
        /// because the unqualified name refers to another type, the one that builds the responses.
        /// This one only parses query input.
        /// </summary>
        private readonly Shared.Api.ViewModels.IModelFactory _sharedModelFactory;

        public MetricsController(
            IPredictionService predictionService,
            IMetricService metricService,
            IModelFactory modelFactory,
            Shared.Api.ViewModels.IModelFactory sharedModelFactory,
            ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _predictionService = predictionService ?? throw new ArgumentNullException(nameof(predictionService));
            _metricService = metricService ?? throw new ArgumentNullException(nameof(metricService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            _sharedModelFactory = sharedModelFactory ?? throw new ArgumentNullException(nameof(sharedModelFactory));
            Logger = loggerFactory.CreateLogger<MetricsController>();
        }

        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/Groups/{groupName}/[controller]", Name = "Predictor.GetMetrics")]
        [ProducesResponseType(typeof(ResourceCollection<Shared.Api.ViewModels.Metrics.MetricViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetForSystem(string systemId, [Sanitize]string groupName)
        {
            try
            {
                // This check runs before any service call, so invalid input gets 400 without a
                // lookup.
                if (!ModelState.IsValid) return BadRequest("Provided parameters are not valid.", ModelState);

                var metrics = await _metricService.GetAllForGroupAsync(systemId, groupName);
                return Ok(_modelFactory.Create(metrics, systemId, groupName));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get metrics for group '{groupName}' and system '{systemId}'.", ex);
            }
        }

        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/Groups/{groupName}/[controller]/{metricName}", Name = "Predictor.GetMetricByName")]
        [ProducesResponseType(typeof(Shared.Api.ViewModels.Metrics.MetricDataViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetForSystemByName(string systemId, [Sanitize]string groupName, [Sanitize]string metricName, GetMetricDataParameters parameters)
        {
            try
            {
                if (!ModelState.IsValid) return BadRequest("Provided parameters are not valid.", ModelState);

                // Parse builds the query constraints from the route values and the query
                // parameters. The parameters are also passed to the response factory and quoted in
                // the not-found message.
                var constraints = _sharedModelFactory.Parse(systemId, groupName, metricName, parameters);
                var result = await _metricService.GetMetricDataAsync(constraints);
                // A null result gives a 404 that quotes the requested StartTime and EndTime, so
                // the caller sees which interval had no data.
                if (result == null) return NotFound($"No data was found for metric '{metricName}', group '{groupName}', system '{systemId}', and interval[StartTime: '{parameters.StartTime}', EndTime: '{parameters.EndTime}'].");

                return Ok(_modelFactory.Create(result, systemId, groupName, parameters));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get data for metric '{metricName}', group '{groupName}', and system '{systemId}'.", ex);
            }
        }

        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/Groups/{groupName}/[controller]/{metricName}/Aggregate", Name = "Predictor.GetAggregatedMetricByName")]
        [ProducesResponseType(typeof(Shared.Api.ViewModels.Metrics.MetricDataValueViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetAggregatedForSystemByName(string systemId, [Sanitize]string groupName, [Sanitize]string metricName, GetMetricDataParameters parameters)
        {
            try
            {
                if (!ModelState.IsValid) return BadRequest("Provided parameters are not valid.", ModelState);

                var constraints = _sharedModelFactory.Parse(systemId, groupName, metricName, parameters);
                // The type is overwritten after Parse and before the fetch, so this action always
                // asks for derived data whatever Parse set. Apart from that and its messages, it
                // matches GetForSystemByName.
                constraints.MetricType = Shared.Models.Metrics.MetricType.Derived;
                var result = await _metricService.GetMetricDataAsync(constraints);
                if (result == null) return NotFound($"No data was found for aggregate metric '{metricName}', group '{groupName}', system '{systemId}', and interval[StartTime: '{parameters.StartTime}', EndTime: '{parameters.EndTime}'].");

                return Ok(_modelFactory.Create(result, systemId, groupName, parameters));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get data for aggregate metric '{metricName}', group '{groupName}', and system '{systemId}'.", ex);
            }
        }

        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Jobs/{jobId:int}/Systems/{systemId:guid}/Groups/{groupName}/[controller]", Name = "Predictor.GetResultMetrics")]
        [SwaggerOperation(Tags = new[] { "Prediction Results" })]
        [ProducesResponseType(typeof(ResourceCollection<Shared.Api.ViewModels.Metrics.MetricViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetForJob(int jobId, string systemId, [Sanitize]string groupName)
        {
            try
            {
                if (!ModelState.IsValid) return BadRequest("Provided parameters are not valid.", ModelState);

                // Job-scoped metric lists come from the prediction service rather than the metric
                // service, and the factory overload also takes the job id.
                var metrics = await _predictionService.GetAllMetricsForGroupAsync(jobId, systemId, groupName);
                return Ok(_modelFactory.Create(metrics, jobId, systemId, groupName));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get metrics for group '{groupName}', system '{systemId}', and job '{jobId}'.", ex);
            }
        }

        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Jobs/{jobId:int}/Systems/{systemId:guid}/Groups/{groupName}/[controller]/{metricName}", Name = "Predictor.GetResultMetricByName", Order = 99)]
        [SwaggerOperation(Tags = new[] { "Prediction Results" })]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        public Task<IActionResult> GetForJobByName(int jobId, string systemId, string groupName, string metricName)
        {
            // It looks nothing up and always returns 404 naming the metric, group, system and job.
            // Task.FromResult supplies the Task the signature requires without an await.
            return Task.FromResult<IActionResult>(NotFound($"Metric '{metricName}' for group '{groupName}', system '{systemId}' and job '{jobId}' was not found."));
        }

        protected override ILogger Logger { get; }

    }
}
