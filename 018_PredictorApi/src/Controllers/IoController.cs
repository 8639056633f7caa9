/*
 * Exposes the predicted IO "Busy" metric of a system within a job in three forms: a paged list of
 * results, the device list, and one device by name. Each action first answers 400 when model
 * binding failed. It then answers 404 for any metric name other than Busy. Only after both checks
 * does it ask the prediction service for data and pass the data to the model factory with the job
 * and system ids. A NotFoundException from these steps becomes 404 with its message, and any other
 * exception becomes a server error.
 */
using System;
using System.Threading.Tasks;
using Hal;
using Core.Api.Controllers;
using Core.Api.Filters;
using Core.Api.ViewModels;
using Core.Attributes;
using Core.Exceptions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Predictor.Api.Controllers.Query;
using Shared.Api.Configuration;
using Core.Paging;
using Core.Sorting;
using Predictor.Api.ViewModels;
using Predictor.Models.Results;
using Predictor.Services;
using Swashbuckle.AspNetCore.Annotations;

namespace Predictor.Api.Controllers
{
    [Authorize(Policy = "Plans Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class IoController : BaseApiController
    {
        private readonly IPredictionService _predictionService;
        private readonly ApiOptions _options;
        private readonly IModelFactory _modelFactory;

        /// <summary>
        /// The options value is read once here. IOptionsSnapshot is computed per request, so each
        /// controller instance sees the configuration as it stood for that request.
        /// </summary>
        public IoController(
            IPredictionService predictionService,
            IModelFactory modelFactory,
            IOptionsSnapshot<ApiOptions> optionsAccessor,
            ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            if (optionsAccessor == null) throw new ArgumentNullException(nameof(optionsAccessor));

            _predictionService = predictionService ?? throw new ArgumentNullException(nameof(predictionService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            _options = optionsAccessor.Value;
            Logger = loggerFactory.CreateLogger<IoController>();
        }

        /// <summary>
        /// The int and guid route constraints keep non-numeric job ids and non-GUID system ids from
        /// matching this route at all, so such requests never reach the action. systemId still
        /// arrives as a string.
        /// </summary>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Jobs/{jobId:int}/Systems/{systemId:guid}/Groups/IO/Metrics/{metricName}", Name = "Predictor.GetIoResults")]
        [SwaggerOperation(Tags = new[] { "Prediction Results" })]
        [ProducesResponseType(typeof(IPagedList<IoViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get(int jobId, string systemId, [Sanitize]string metricName, IoResultParameters parameters)
        {
            try
            {
                if (!ModelState.IsValid) return BadRequest("Provided options are not valid.", ModelState);
                // The comparison ignores case, so 'busy' and 'BUSY' pass. Any other name, such as
                // 'Idle', returns 404 without calling the service.
                if (!metricName.Equals("Busy", StringComparison.OrdinalIgnoreCase)) return NotFound($"Metric '{metricName}' for group 'IO', system '{systemId}', and job '{jobId}' was not found.");

                // A missing PageSize falls back to the configured default. For example, with
                // PageSize null and an options PageSize of 50, the requested page holds up to 50
                // items.
                var paging = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);
                // A null or empty Sort means no sorting. Otherwise the value is trimmed, so ' name
                // ' becomes 'name'. A value made only of spaces passes the check and reaches the
                // constructor as an empty string.
                var sorting = string.IsNullOrEmpty(parameters.Sort) ? null : new SortingConstraints(parameters.Sort.Trim());

                var pagedResults = await _predictionService.GetAllIoAsync(jobId, systemId, paging, sorting).ConfigureAwait(false);
                // The same parameters object that produced the paging and sorting is passed on to
                // the factory along with the job and system ids.
                return Ok(_modelFactory.Create(pagedResults, jobId, systemId, parameters));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get metric '{metricName}' for group 'IO', system '{systemId}', and job '{jobId}'.", ex);
            }
        }

        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Jobs/{jobId:int}/Systems/{systemId:guid}/Groups/IO/Metrics/{metricName}/Devices", Name = "Predictor.GetIoResultDevices")]
        [ProducesResponseType(typeof(ResourceCollection<IoOverviewViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetDevices(int jobId, string systemId, [Sanitize]string metricName)
        {
            try
            {
                if (!ModelState.IsValid) return BadRequest("Provided options are not valid.", ModelState);
                if (!metricName.Equals("Busy", StringComparison.OrdinalIgnoreCase)) return NotFound($"Metric '{metricName}' for group 'IO', system '{systemId}', and job '{jobId}' was not found.");

                // This overload is called without paging or sorting constraints. Its result goes
                // to a factory overload that takes only the job and system ids.
                var cpus = await _predictionService.GetAllIoAsync(jobId, systemId).ConfigureAwait(false);
                return Ok(_modelFactory.Create(cpus, jobId, systemId));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get metric '{metricName}' for group 'IO', system '{systemId}', and job '{jobId}'.", ex);
            }
        }

        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Jobs/{jobId:int}/Systems/{systemId:guid}/Groups/IO/Metrics/{metricName}/Devices/{deviceName}", Name = "Predictor.GetIoResultByName")]
        [SwaggerOperation(Tags = new[] { "Prediction Results" })]
        [ProducesResponseType(typeof(IoViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        [Decode]
        public async Task<IActionResult> GetByName(int jobId, string systemId, [Sanitize]string metricName, [Sanitize]string deviceName)
        {
            try
            {
                if (!ModelState.IsValid) return BadRequest("Provided options are not valid.", ModelState);
                if (!metricName.Equals("Busy", StringComparison.OrdinalIgnoreCase)) return NotFound($"Metric '{metricName}' for group 'IO', system '{systemId}', and job '{jobId}' was not found.");

                var device = await _predictionService.FindIoByNameAsync(jobId, systemId, deviceName).ConfigureAwait(false);
                // A null device is answered with a 404 that names the device. This is separate
                // from the NotFoundException path, which covers exceptions the service raises.
                if (device == null) return NotFound($"Device '{deviceName}' for metric '{metricName}', group 'IO', system '{systemId}', and job '{jobId}' was not found.");

                return Ok(_modelFactory.Create(device, jobId, systemId));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get device '{deviceName}' for metric '{metricName}', group 'IO', system '{systemId}', and job '{jobId}'.", ex);
            }
        }

        protected override ILogger Logger { get; }


    }
}
