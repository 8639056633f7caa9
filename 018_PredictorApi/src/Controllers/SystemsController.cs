using Hal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Predictor.Api.Controllers.Query;
using Predictor.Api.Services;
using Predictor.Api.ViewModels;
using Predictor.Api.ViewModels.Systems;
using Predictor.Models;
using Predictor.Services;
using Shared.Api.ViewModels.Systems;
using Shared.Models;
using System;
using System.Threading.Tasks;
using Core.Api.Controllers;
using Core.Api.Filters;
using Core.Api.ViewModels;

namespace Predictor.Api.Controllers
{
    /// <summary>
    /// Every action here needs ViewPlans in addition to the class-wide policy.
    /// </summary>
    [Authorize(Policy = "Plans Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class SystemsController : BaseApiController
    {
        private readonly ISystemService _service;
        private readonly ViewModels.Systems.ISystemModelFactory _modelFactory;

        public SystemsController(ISystemService service, ViewModels.Systems.ISystemModelFactory modelFactory, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            Logger = loggerFactory.CreateLogger<SystemsController>();
        }

        /// <summary>
        /// Returns the default time period for the specified system
        /// </summary>
        /// <param name="id">Unique ID of a system</param>
        /// <param name="parameters">Query parameters to customize the output of the request</param>
        /// <returns>Default time period for the system</returns>
        /// <remarks>
        /// The `earliestAllowedTime` parameter is a required XDS timestamp which is used to determine 
        /// the earliest time to use when selecting the default time period. The `latestAllowedTime` 
        /// parameter is an optional XDS timestamp which is used to determine the latest time to use when 
        /// selecting the default time period. If not provided, the current time is used as the latest 
        /// allowed time.
        ///
        /// The `intervalSize` parameter is optional and defines the interval size for the summary data being
        /// evaluated. If not specified, a default interval size is used.
        /// </remarks>
        /// <response code="200">Default time period for the system</response>
        /// <response code="400">Provided details are invalid</response>
        /// <response code="404">Could not find system or a default time period</response>
        /// <response code="500">Failed to get default time period</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet, Route("[controller]/{id:guid}/DefaultTimePeriod", Name = "Predictor.GetDefaultTimePeriod")]
        [ProducesResponseType(typeof(DefaultTimePeriodViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetDefaultTimePeriod(string id, GetDefaultTimePeriodParameters parameters)
        {
            try
            {
                // A valid model is not enough. Without EarliestAllowedTime the code falls through
                // to the 400 reply, which then may carry no model errors.
                if (ModelState.IsValid)
                {
                    if (parameters.EarliestAllowedTime != null)
                    {
                        // The time values are read as Unix milliseconds at offset zero, e.g. 60000
                        // is one minute after the epoch. Values outside DateTimeOffset's range
                        // throw ArgumentOutOfRangeException, which the general catch turns into
                        // 500.
                        var earliestTime = DateTimeOffset.FromUnixTimeMilliseconds(parameters.EarliestAllowedTime.Value);
                        // An omitted latest time is resolved to the current UTC time here, once
                        // per request.
                        var latestTime = parameters.LatestAllowedTime == null ? DateTimeOffset.UtcNow : DateTimeOffset.FromUnixTimeMilliseconds(parameters.LatestAllowedTime.Value);
                        var timeInterval = new Shared.Services.Constraints.TimeInterval
                        {
                            StartTime = earliestTime,
                            EndTime = latestTime
                        };
                        // A null IntervalSize is passed through, leaving the interval choice to
                        // the service.
                        var period = await _service.GetDefaultTimePeriodForSystemAsync(id, timeInterval, parameters.IntervalSize);
                        if (period == null)
                        {
                            // The message echoes the raw earliest milliseconds and the resolved
                            // latest time, so an omitted latest time shows as "now". A null
                            // interval size shows as "Default".
                            return NotFound($"Default time period for system '{id}', earliest time '{parameters.EarliestAllowedTime.Value}', latest time '{latestTime.ToUnixTimeMilliseconds()}', and interval size '{ parameters.IntervalSize?.ToString() ?? "Default" }' was not found.");
                        }
                        // The original parameters go to the factory, not the resolved interval, so
                        // links reflect what the caller sent.
                        return Ok(_modelFactory.Create(period, id, parameters));
                    }
                }
                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Core.Exceptions.NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get default time period for system '{id}'.", ex);
            }
        }

        /// <summary>
        /// Retrieve a list of systems for a specified job
        /// </summary>
        /// <param name="jobId">Unique ID of the job</param>
        /// <returns>System collection</returns>
        /// <remarks>
        /// Each item in the collection contains a self link to the system along with a link to query 
        /// the <a href="#operation/Predictor.GetResourcesByJob">resources of the system</a>.
        /// </remarks>
        /// <response code="200">System result collection</response>
        /// <response code="404">Could not find a job by the specified ID or no systems are attached to a job</response>
        /// <response code="500">Failed to get systems</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet, Route("Jobs/{jobId:int}/[controller]", Name = "Predictor.GetSystemsByJobId")]
        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(Tags = new[] { "Prediction Results" })]
        [ProducesResponseType(typeof(ResourceCollection<SystemViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetByJobId(int jobId)
        {
            try
            {
                // The service signals a missing job by throwing, so there is no null check here.
                // An empty system list is returned as 200.
                var systems = await _service.GetAllForJobAsync(jobId);
                return Ok(_modelFactory.Create(systems, jobId));
            }
            catch (Core.Exceptions.NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get systems for job '{jobId}'.", ex);
            }
        }

        /// <summary>
        /// Returns a system result for the specified system and job identifier
        /// </summary>
        /// <param name="jobId">Unique ID of a job</param>
        /// <param name="id">Unique ID of the system to retrieve</param>
        /// <returns>System for a job</returns>
        /// <response code="200">System for a job</response>
        /// <response code="404">Unable to find a System with the specified identifier</response>
        /// <response code="500">Failed to get system</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet, Route("Jobs/{jobId:int}/[controller]/{id:guid}", Name = "Predictor.GetSystemByIdForJob")]
        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(Tags = new[] { "Prediction Results" })]
        [ProducesResponseType(typeof(SystemViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetByIdForJob(int jobId, string id)
        {
            try
            {
                // The service takes the system id before the job id, the reverse of the route
                // order.
                var system = await _service.FindByIdForJobAsync(id, jobId);
                if (system == null)
                {
                    // A null result means the system is not in this job. A missing job surfaces as
                    // NotFoundException instead. Both give 404.
                    return NotFound($"System '{id}' for job '{jobId}' was not found.");
                }
                return Ok(_modelFactory.Create(system, jobId));
            }
            catch (Core.Exceptions.NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get system '{id}' for job '{jobId}'.", ex);
            }
        }

        protected override ILogger Logger { get; }
    }
}
