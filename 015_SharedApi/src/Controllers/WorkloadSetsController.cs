/*
 * Serves workload sets for one system over a time window. Each action checks model state, turns
 * the start and end times into an interval through the workload model factory, fetches data from
 * the system service and maps it to view models. A null result or NotFoundException becomes 404,
 * and any other exception becomes a 500 through ServerError.
 */
using System;
using System.Threading.Tasks;
using Core.Api.Filters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Shared.Models;
using Shared.Services;
using Shared.Services.Constraints;
using Shared.Api.Controllers.Query;
using Shared.Api.Services;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Attributes;
using Core.Exceptions;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Hal;
using Shared.Api.Configuration;
using Shared.Api.ViewModels;
using Shared.Api.ViewModels.Systems;
using Core.Api.Mvc;
using Shared.Api.Constants;
using System.IO;

namespace Shared.Api.Controllers
{
    /// <summary>
    /// The class policy and each action's ViewSystems policy are combined, so a caller must satisfy
    /// both.
    /// </summary>
    [Authorize(Policy="Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class WorkloadSetsController : BaseApiController
    {
        /// <summary>
        /// Supplies the workload set data; the controller only shapes and returns it.
        /// </summary>
        private readonly ISystemService _systemService;
        /// <summary>
        /// Parses query parameters into an interval and builds the response view models.
        /// </summary>
        private readonly IWorkloadModelFactory _modelFactory;

        /// <summary>
        /// The logger is created for this controller type from the same factory given to the base
        /// class.
        /// </summary>
        protected override ILogger Logger { get; }

        public WorkloadSetsController(
            ISystemService systemService,
            IWorkloadModelFactory modelFactory,
            ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            // Null dependencies fail at construction rather than on the first request.
            _systemService = systemService ?? throw new ArgumentNullException(nameof(systemService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            Logger = loggerFactory.CreateLogger<WorkloadSetsController>();
        }

        #region WorkloadSets

        /// <summary>
        /// Get a list of all workload sets for a system.
        /// </summary>
        /// <param name="systemId">Unique identifier of the system.</param>
        /// <returns>200 OK</returns>
        /// <response code="200">Success</response>
        /// <response code="404">Not found</response>
        /// <response code="400">Invalid input</response>
        /// <response code="500">Error</response>
        /// <remarks>
        /// <para>The following query string parameters are required:</para>
        /// <list type="bullet">
        /// <item><description><b>startTime</b>: The minimum start date and time of the data to retrieve. (See Time Format section for usage)</description></item>
        /// <item><description><b>endTime</b>: The maximum start date and time of the data to retrieve. (See Time Format section for usage)</description></item>
        /// </list>
        /// <para>The following query string parameters are optional:</para>
        /// <list type="bullet">
        /// <item><description><b>include</b>: Additional fields to include with the response. Currently only supports value of "workloads".</description></item>
        /// </list>
        /// </remarks>
        [Authorize(Policy = "ViewSystems")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/[controller]", Name = RouteConstants.GetWorkloadSets)]
        [ProducesResponseType(typeof(ResourceCollection<WorkloadSetViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get(string systemId, WorkloadSetListParameters parameters)
        {
            // NotFoundException is caught before the general handler so it yields 404, not 500.
            try
            {
                // Failed Required, GreaterThanEqualTo or ValidValues checks on the parameters
                // return 400 before any service call.
                if (!ModelState.IsValid)
                {
                    return BadRequest("Provided options are not valid.", ModelState);
                }

                // The interval is built only from StartTime and EndTime, which validation has
                // already made present and ordered.
                IInterval interval = _modelFactory.Parse(parameters);

                var results = await _systemService.GetWorkloadSetsForSystemAsync(systemId, interval);
                // A null result means the system has no workload sets to return, which is reported
                // as 404 rather than an empty list.
                if (results == null)
                {
                    return NotFound($"Workload sets for system '{systemId}' were not found.");
                }

                // Include accepts only "workloads", so any non-empty value that passed validation
                // keeps the workloads. When it is empty, each set's Workloads is set to null on
                // the fetched objects so the response leaves them out.
                if (string.IsNullOrEmpty(parameters.Include))
                {
                    foreach (var item in results)
                    {
                        item.Workloads = null;
                    }
                }

                // The factory receives systemId and parameters along with the sets and wraps them
                // in a 200 response.
                return Ok(_modelFactory.Create(results, systemId, parameters));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get workload sets for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Returns one workload set by name. Unlike the list action, it has no Include parameter
        /// and does not strip workloads.
        /// </summary>
        [Authorize(Policy = "ViewSystems")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/[controller]/{name}", Name = RouteConstants.GetWorkloadSetByName)]
        [ProducesResponseType(typeof(WorkloadSetViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetByName(string systemId, [Sanitize]string name, WorkloadSetParameters parameters)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest("Provided options are not valid.", ModelState);
                }

                // The same factory parse as the list action gives both endpoints one interval
                // meaning.
                IInterval interval = _modelFactory.Parse(parameters);

                WorkloadSet set = await _systemService.GetWorkloadSetForSystemAsync(systemId, name, interval);
                // A missing set returns 404 naming both the set and the system.
                if (set == null)
                {
                    return NotFound($"Workload set '{name}' for system '{systemId}' was not found.");
                }

                return Ok(_modelFactory.Create(set, systemId, parameters));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                // The message names both the set and the system so the failing lookup can be
                // identified.
                return ServerError($"Failed to get workload set '{name}' for system '{systemId}'.", ex);
            }
        }

        #endregion
    }
}
