/*
 * Serves GET endpoints for the resources under one metric: the list of resources and one
 * resource's data. Both follow the metrics controller's pattern: check model state, parse request
 * values into constraints through the shared factory, call the resource service and build the
 * response through the metrics model factory. Invalid model state gives 400, NotFoundException
 * gives 404 and other exceptions give 500. The list action also maps NotSupportedException to 400,
 * and the data action maps a null result to 404.
 */
using System;
using System.Threading.Tasks;
using Core.Api.Filters;
using Core.Attributes;
using Core.Exceptions;
using Metrics.Api.ViewModels;
using Metrics.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Shared.Api.Configuration;
using Shared.Api.Controllers.Query;
using Shared.Models;
using Shared.Services.Constraints;

namespace Metrics.Api.Controllers
{
    [Authorize(Policy = "Metrics Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class ResourcesController : Core.Api.Controllers.BaseApiController
    {
        /// <summary>
        /// Taken from an options snapshot, which is computed once per scope, so the value is fixed
        /// for the lifetime of this controller instance.
        /// </summary>
        private readonly ApiOptions _options;
        private readonly IResourceService _resourceService;
        private readonly IModelFactory _modelFactory;
        private readonly Shared.Api.ViewModels.IModelFactory _sharedModelFactory;

        public ResourcesController(
            IResourceService resourceService,
            IModelFactory modelFactory,
            Shared.Api.ViewModels.IModelFactory sharedModelFactory,
            IOptionsSnapshot<ApiOptions> optionsAccessor,
            ILoggerFactory loggerFactory
        )
            : base(loggerFactory)
        {
            // Checked separately from the others because its Value is read below and cannot be
            // guarded with the null-coalescing pattern.
            if (optionsAccessor == null)
                throw new ArgumentNullException(nameof(optionsAccessor));

            _resourceService = resourceService ?? throw new ArgumentNullException(nameof(resourceService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            _sharedModelFactory = sharedModelFactory ?? throw new ArgumentNullException(nameof(sharedModelFactory));
            _options = optionsAccessor.Value;
            Logger = loggerFactory.CreateLogger<ResourcesController>();
        }

        [Authorize(Policy = "ViewMetrics")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/Groups/{group}/Metrics/{metric}/[controller]", Name = "Metrics.GetMetricResources")]
        [ProducesResponseType(typeof(Hal.ResourceCollection<MetricResourceViewModel>), 200)]
        [ProducesResponseType(typeof(Core.Api.ViewModels.ErrorViewModel), 404)]
        [ProducesResponseType(typeof(Core.Api.ViewModels.InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(Core.Api.ViewModels.ErrorsViewModel), 500)]
        public async Task<IActionResult> Get(string systemId, [Sanitize] string group, [Sanitize] string metric, GetResourcesParameters parameters)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // The resource-listing Parse overload takes the metric name and
                    // GetResourcesParameters, which produces GetResourcesConstraints rather than
                    // data constraints.
                    GetResourcesConstraints constraints = _sharedModelFactory.Parse(systemId, group, metric, parameters);
                    // No null check follows, so the service result goes straight to the factory.
                    var resources = await _resourceService.GetAllResourcesAsync(constraints);

                    return Ok(_modelFactory.Create(resources, systemId, group, metric, parameters));
                }

                return BadRequest("Provided parameters are not valid.", ModelState);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (NotSupportedException ex)
            {
                // Only this action turns NotSupportedException into 400; in the resource data
                // action the same exception would fall to the 500 branch.
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                // Catches every remaining exception; the message names the metric, group and
                // system.
                return ServerError($"Failed to get resources for metric '{metric}', group '{group}', and system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Returns data for one named resource of a metric over the requested interval; systemId
        /// must again satisfy the guid route constraint.
        /// </summary>
        [Authorize(Policy = "ViewMetrics")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/Groups/{group}/Metrics/{metric}/[controller]/{resource}", Name = "Metrics.GetMetricResourceByName")]
        [ProducesResponseType(typeof(MetricResourceViewModel), 200)]
        [ProducesResponseType(typeof(Core.Api.ViewModels.ErrorViewModel), 404)]
        [ProducesResponseType(typeof(Core.Api.ViewModels.InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(Core.Api.ViewModels.ErrorsViewModel), 500)]
        [Decode]
        public async Task<IActionResult> GetForMetricByName(string systemId, [Sanitize] string group, [Sanitize] string metric, [Sanitize] string resource, GetMetricDataParameters parameters)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // The overload that also takes the resource name yields
                    // GetResourceDataConstraints for the resource service.
                    GetResourceDataConstraints constraints = _sharedModelFactory.Parse(systemId, group, metric, resource, parameters);
                    var metricData = await _resourceService.GetResourceDataAsync(constraints);

                    // A null result becomes 404, and the message includes the resource name as
                    // well as the interval text.
                    if (metricData == null)
                        return NotFound($"No data was found for resource '{resource}', metric '{metric}', group '{group}', system '{systemId}', and interval[{GetIntervalString(parameters)}].");

                    // Uses the factory overload that takes a resource name, so the response
                    // describes that single resource's data.
                    return Ok(_modelFactory.Create(metricData, systemId, group, resource, parameters));
                }

                return BadRequest("Provided parameters are not valid.", ModelState);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                // Any exception other than NotFoundException becomes 500 here, and the message
                // names the resource along with its metric, group and system.
                return ServerError($"Failed to get data for resource '{resource}', metric '{metric}', group '{group}', and system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Same logic as MetricsController's helper: Back wins when set, otherwise the start and
        /// end times are printed.
        /// </summary>
        private string GetIntervalString(GetMetricDataParameters parameters)
        {
            return parameters.Back.HasValue ? $"Back: '{parameters.Back.Value}'" : $"StartTime: '{parameters.StartTime}', EndTime: '{parameters.EndTime}'";
        }

        protected override ILogger Logger { get; }
    }
}
