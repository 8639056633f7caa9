/*
 * Serves read-only HTTP endpoints for metric groups. A caller can get the groups currently defined
 * for a system, or the groups recorded in a prediction job's results for that system. A further
 * endpoint returns a default time period for a named group. Each action follows the same shape:
 * check ModelState where it applies, call one of three injected services, turn a null lookup into
 * a 404, and pass the data to the shared model factory, whose Create overload is chosen by its
 * argument list. Where NotFoundException is caught it becomes a 404, and any other exception
 * becomes a 500 through ServerError.
 */
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Attributes;
using Core.Exceptions;
using Hal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Predictor.Api.Controllers.Query;
using Predictor.Api.ViewModels;
using Predictor.Services;
using Shared.Api.ViewModels.Metrics;
using Shared.Services.Constraints;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Predictor.Api.Controllers
{
    /// <summary>
    /// Controller for viewing groups for systems and prediction results.
    /// </summary>
    [Authorize(Policy = "Plans Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class GroupsController : BaseApiController
    {
        #region Fields

        /// <summary>
        /// Supplies prediction-job data; the two job-scoped actions read groups and their metrics
        /// from it.
        /// </summary>
        private readonly IPredictionService _predictionService;
        /// <summary>
        /// Supplies a system's current groups and metrics to the two system-scoped actions.
        /// </summary>
        private readonly IMetricService _metricService;
        /// <summary>
        /// Used only by GetDefaultTimePeriod, the one action whose route carries no system id.
        /// </summary>
        private readonly ISystemService _systemService;
        /// <summary>
        /// Shared view-model factory; the Create overload called depends on whether a job id, a
        /// metric list or the time parameters are passed with the data.
        /// </summary>
        private readonly Api.ViewModels.IModelFactory _modelFactory;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupsController"/> class with the specified arguments.
        /// </summary>
        /// <param name="predictionService"><see cref="IPredictionService"/> for managing predictions and results.</param>
        /// <param name="metricService"><see cref="IMetricService"/> for managing metrics and groups.</param>
        /// <param name="systemService"><see cref="ISystemService"/> for managing systems and groups.</param>
        /// <param name="modelFactory"><see cref="Api.ViewModels.IModelFactory"/> for creating view models.</param>
        /// <param name="loggerFactory"><see cref="ILoggerFactory"/> for creating loggers.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="predictionService"/> is null.
        /// Thrown if <paramref name="metricService"/> is null.
        /// Thrown if <paramref name="systemService"/> is null.
        /// Thrown if <paramref name="modelFactory"/> is null.
        /// Thrown if <paramref name="loggerFactory"/> is null.
        /// </exception>
        public GroupsController(IPredictionService predictionService, IMetricService metricService, ISystemService systemService, Api.ViewModels.IModelFactory modelFactory, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            // Dependencies are checked in parameter order, so the first null argument decides
            // which ArgumentNullException is thrown.
            _predictionService = predictionService ?? throw new ArgumentNullException(nameof(predictionService));
            _metricService = metricService ?? throw new ArgumentNullException(nameof(metricService));
            _systemService = systemService ?? throw new ArgumentNullException(nameof(systemService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            // The null-conditional call lets a null loggerFactory reach the throw expression
            // instead of invoking CreateLogger on null; the generic argument gives the logger this
            // controller's type as its category.
            Logger = loggerFactory?.CreateLogger<GroupsController>() ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the logger for this controller.
        /// </summary>
        protected override ILogger Logger { get; }

        #endregion

        #region Methods

        #region Systems

        /// <summary>
        /// Gets all available groups for a system.
        /// </summary>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet("Systems/{systemId:guid}/[controller]", Name = "Predictor.GetGroups")]
        [ProducesResponseType(typeof(ResourceCollection<GroupViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get(string systemId)
        {
            // There is no ModelState check, because the guid route constraint stops a malformed
            // systemId before the action runs. There is also no NotFoundException branch, so any
            // exception from the service, whatever its type, is reported as a 500.
            try
            {
                // Execute
                var groups = await _metricService.GetAllGroupsAsync(systemId);

                // Return
                return Ok(_modelFactory.Create(groups, systemId));
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get groups for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Gets a specified group for a system.
        /// </summary>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet("Systems/{systemId:guid}/[controller]/{name}", Name = "Predictor.GetGroupByName")]
        [ProducesResponseType(typeof(GroupViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetByName(string systemId, [Sanitize] string name)
        {
            try
            {
                // ModelState covers binding and attribute validation of name; when it is invalid,
                // neither service call is made and the request ends at the BadRequest below.
                if (ModelState.IsValid)
                {
                    // Validate Group exists
                    var group = await _metricService.FindGroupByNameAsync(systemId, name);
                    // The group lookup runs first, so a missing group yields a specific 404 and
                    // the metrics query is skipped; the group and its metrics come from two
                    // separate calls.
                    if (group is null)
                    {
                        return NotFound($"Group '{name}' for system '{systemId}' was not found.");
                    }

                    // Execute
                    var metrics = await _metricService.GetAllForGroupAsync(systemId, name);

                    // Return
                    return Ok(_modelFactory.Create(group, metrics, systemId));
                }
                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (NotFoundException ex)
            {
                // NotFoundException has to be caught before the general Exception clause, since C#
                // rejects a derived-type catch placed after a base-type one; the service's own
                // message becomes the 404 text unchanged.
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get group '{name}' for system '{systemId}'.", ex);
            }
        }

        #endregion

        #region Predictions

        /// <summary>
        /// Gets all available groups from a prediction job for a system.
        /// </summary>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet("Jobs/{jobId:int}/Systems/{systemId:guid}/[controller]", Name = "Predictor.GetResultGroups")]
        [SwaggerOperation(Tags = new[] { "Prediction Results" })]
        [ProducesResponseType(typeof(ResourceCollection<GroupViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get(int jobId, string systemId)
        {
            // Route constraints require jobId to be an integer and systemId a guid, which keeps
            // this overload apart from the system-only Get that shares its name.
            try
            {
                if (ModelState.IsValid)
                {
                    // Execute
                    var groups = await _predictionService.GetAllGroupsAsync(jobId, systemId);

                    // Return
                    return Ok(_modelFactory.Create(groups, jobId, systemId));
                }
                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (NotFoundException ex)
            {
                // Unlike the system-scoped Get, a NotFoundException from the prediction service
                // here becomes a 404 carrying the service's message rather than a 500.
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get groups for system '{systemId}' and job '{jobId}'.", ex);
            }
        }

        /// <summary>
        /// Gets a specified group from a prediction job for a system.
        /// </summary>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet("Jobs/{jobId:int}/Systems/{systemId:guid}/[controller]/{name}", Name = "Predictor.GetResultGroupByName")]
        [SwaggerOperation(Tags = new[] { "Prediction Results" })]
        [ProducesResponseType(typeof(GroupViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetByName(int jobId, string systemId, [Sanitize] string name)
        {
            try
            {
                // Same flow as the system-scoped GetByName, except that every service call and the
                // factory call also receive jobId.
                if (ModelState.IsValid)
                {
                    // Validate Group exists
                    var group = await _predictionService.FindGroupByNameAsync(jobId, systemId, name);
                    if (group is null)
                    {
                        // The message includes all three keys because this lookup does not say
                        // which of them failed to match.
                        return NotFound($"Group '{name}' for system '{systemId}' and job '{jobId}' was not found.");
                    }

                    // Execute
                    var metrics = await _predictionService.GetAllMetricsForGroupAsync(jobId, systemId, name);

                    // Return
                    return Ok(_modelFactory.Create(group, metrics, jobId, systemId));
                }
                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get group '{name}' for system '{systemId}' and job '{jobId}'.", ex);
            }
        }

        /// <summary>
        /// Gets a default time period for a specified group and time parameters.
        /// </summary>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet("[controller]/{groupName}/DefaultTimePeriod", Name = "Predictor.GetDefaultTimePeriodForGroup")]
        [ProducesResponseType(typeof(DefaultTimePeriodViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetDefaultTimePeriod([Sanitize] string groupName, GetDefaultTimePeriodParameters parameters)
        {
            try
            {
                // EarliestAllowedTime is checked explicitly on top of ModelState; if it is absent,
                // the request falls through to the BadRequest even when ModelState reports no
                // errors.
                if (ModelState.IsValid && parameters.EarliestAllowedTime.HasValue)    // Sanity check in case model binding interceptor fails
                {
                    // Create time constraints
                    var earliestTime = DateTimeOffset.FromUnixTimeMilliseconds(parameters.EarliestAllowedTime.Value);
                    // Both bounds are Unix epoch milliseconds; for example, 86400000 is one day
                    // after the epoch. When LatestAllowedTime is omitted, the window ends at the
                    // current UTC time, so the end bound moves with each request.
                    var latestTime = parameters.LatestAllowedTime.HasValue ? DateTimeOffset.FromUnixTimeMilliseconds(parameters.LatestAllowedTime.Value) : DateTimeOffset.UtcNow;
                    // No ordering check is made here, so an earliest time later than the latest
                    // time is passed to the service unchanged.
                    var interval = new TimeInterval { StartTime = earliestTime, EndTime = latestTime };

                    // Execute
                    var timePeriod = await _systemService.GetDefaultTimePeriodForGroupAsync(groupName, interval, parameters.IntervalSize);

                    // Validate time period exists
                    if (timePeriod is null)
                    {
                        // A null result becomes a 404 whose message echoes the effective bounds in
                        // milliseconds, including a defaulted latest time, and prints "Default"
                        // when IntervalSize was not supplied.
                        return NotFound($"Default time period for group '{groupName}', earliest time '{parameters.EarliestAllowedTime.Value}', latest time '{latestTime.ToUnixTimeMilliseconds()}', and interval size '{parameters.IntervalSize?.ToString() ?? "Default"}' was not found.");
                    }

                    // Return
                    return Ok(_modelFactory.Create(timePeriod, groupName, parameters));
                }
                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                // This catch also receives the ArgumentOutOfRangeException that
                // FromUnixTimeMilliseconds throws for values outside the range DateTimeOffset
                // supports, so such input yields a 500 rather than a 400.
                return ServerError($"Failed to get default time period for group '{groupName}'.", ex);
            }
        }
        #endregion
        #endregion
    }
}
