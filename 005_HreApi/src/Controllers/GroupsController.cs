using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Attributes;
using Core.Paging;
using Hal;
using Hre.Api.Controllers.Query;
using Hre.Api.ViewModels;
using Hre.Services;
using Shared.Api.Configuration;
using Shared.Api.Controllers.Query;

namespace Hre.Api.Controllers
{
    /// <summary>
    /// Each action also requires the ViewHre policy, and a request must pass both policies.
    /// </summary>
    [Authorize(Policy = "Hre Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class GroupsController : BaseApiController
    {
        private readonly IHreService _service;
        private readonly IConfigurationService _configurationService;
        private readonly IModelFactory _modelFactory;
        private readonly ApiOptions _options;

        public GroupsController(IHreService service, IConfigurationService configurationService,
            IModelFactory modelFactory, IOptionsSnapshot<ApiOptions> options, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            // This is read once per controller instance, so the default page size stays fixed for
            // the request.
            _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
            Logger = loggerFactory.CreateLogger<GroupsController>();
        }

        /// <summary>Gets the KPI Logs for a group from a specific date time combination.</summary>
        /// <param name="group">The group to get the Logs.</param>
        /// <param name="time">The date time to get the Logs.</param>
        /// <returns>A <see cref="ResourceCollection{T}" /> that contains all of the KPI Logs for the specified group from dateTime combination for the specified dateTime.</returns>
        /// <response code="200">Success</response>
        /// <response code="400">The provided request body is null, empty, or improperly formatted.</response>
        /// <response code="500">Server Error</response>
        [Authorize(Policy = "ViewHre")]
        [HttpGet]
        [Route("Health/[controller]/{group}/Logs", Name = "Hre.GetKpiGroupLogs")]
        [ProducesResponseType(typeof(ResourceCollection<KpiLogViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetHealthLogs([Sanitize]string group, [Required]long time)
        {
            try
            {
                if(ModelState.IsValid)
                {
                    // Logs come from the configuration service, not from the HRE service.
                    var result = await _configurationService.GetKpiLogsForGroupAsync(group, time);

                    // The requested time is passed to the factory along with the logs.
                    var response = _modelFactory.Create(result, time);

                    return Ok(response);
                }

                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                // The message includes the group and time so a failed lookup can be traced.
                return ServerError($"Failed to get Kpi logs for group '{group}' and time '{time}'.", ex);
            }
        }

        /// <summary>Get the appropriate efficiency configuration per group.</summary>
        /// <returns>A list of <see cref="GroupEfficiencyViewModel" /> that contains the group-level efficiency configuration.</returns>
        /// <response code="200">Success</response>
        /// <response code="400">The provided request body is null, empty, or improperly formatted.</response>
        /// <response code="500">Server Error</response>
        [Authorize(Policy = "ViewHre")]
        [HttpGet]
        [Route("Efficiency/[controller]", Name = "Hre.GetKpiEfficiencyGroups")]
        [ProducesResponseType(typeof(ResourceCollection<GroupEfficiencyViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetEfficiencyGroups(GetEfficiencyGroupsParameters parameters)
        {
            try
            {
                if(ModelState.IsValid)
                {
                    // A missing page size falls back to the configured default.
                    PagingConstraints constraints = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);
                    var result = await _service.GetGroupEfficiencyAsync(constraints, parameters.SearchQuery, parameters.TypeFilter);
                    // The whole parameter object goes to the factory, not just the paging
                    // constraints.
                    var response = _modelFactory.Create(result, parameters);

                    return Ok(response);
                }

                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get Kpi group efficiency.", ex);
            }
        }

        /// <summary>Get the appropriate health configuration and logs per group.</summary>
        /// <returns>A list of <see cref="GroupHealthViewModel" /> that contains the group-level health configuration and logs.</returns>
        /// <response code="200">Success</response>
        /// <response code="400">The provided request body is null, empty, or improperly formatted.</response>
        /// <response code="500">Server Error</response>
        [Authorize(Policy = "ViewHre")]
        [HttpGet]
        [Route("Health/[controller]", Name = "Hre.GetKpiHealthGroups")]
        [ProducesResponseType(typeof(ResourceCollection<GroupHealthViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetHealthGroups(GetHealthGroupsParameters parameters)
        {
            try
            {
                if(ModelState.IsValid)
                {
                    // A missing page size falls back to the configured default.
                    PagingConstraints constraints = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);
                    var result = await _service.GetGroupHealthAsync(constraints, parameters.SearchQuery, parameters.TypeFilter);
                    var response = _modelFactory.Create(result, parameters);

                    return Ok(response);
                }

                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get Kpi group health.", ex);
            }
        }

        /// <summary>Get the appropriate health configuration and details per group.</summary>
        /// <returns>The group-level health configuration and details.</returns>
        /// <response code="200">Success</response>
        /// <response code="400">The provided request body is null, empty, or improperly formatted.</response>
        /// <response code="500">Server Error</response>
        [Authorize(Policy = "ViewHre")]
        [HttpGet]
        [Route("Health/[controller]/{group}", Name = "Hre.GetKpiHealthGroup")]
        [ProducesResponseType(typeof (GroupHealthViewModel), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetGroupHealth([Sanitize]string group)
        {
            try
            {
                if(ModelState.IsValid)
                {
                    var result = await _service.GetHealthForGroupAsync(group);
                    // A null result means the group is unknown; it returns 404 before any mapping
                    // happens.
                    if(result == null)
                    {
                        return NotFound($"Health group '{group}' was not found.");
                    }
                    var response = _modelFactory.Create(result);

                    return Ok(response);
                }

                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get Kpi health for group '{group}'.", ex);
            }
        }

        /// <summary>
        /// The logger is created for this controller type, so log entries carry its category.
        /// </summary>
        protected override ILogger Logger { get; }
    }
}
