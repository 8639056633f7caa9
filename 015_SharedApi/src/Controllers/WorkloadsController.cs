using System;
using System.Collections.Generic;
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
    /// Every action needs this class-level "Api Policy" and also its own "ViewSystems" policy, so a
    /// caller must satisfy both.
    /// </summary>
    [Authorize(Policy="Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class WorkloadsController : BaseApiController
    {
        private readonly ISystemService _systemService;
        private readonly IModelFactory _modelFactory;
        private readonly IWorkloadModelFactory _workloadModelFactory;

        protected override ILogger Logger { get; }

        /// <summary>
        /// All three services are mandatory, and a null one fails construction with
        /// ArgumentNullException instead of surfacing later as a 500.
        /// </summary>
        public WorkloadsController(
            ISystemService systemService,
            IModelFactory modelFactory,
            IWorkloadModelFactory workloadModelFactory,
            ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _systemService = systemService ?? throw new ArgumentNullException(nameof(systemService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            _workloadModelFactory = workloadModelFactory ?? throw new ArgumentNullException(nameof(workloadModelFactory));
            // This overrides the base logger so entries are categorised under this controller.
            Logger = loggerFactory.CreateLogger<WorkloadsController>();
        }

        #region Workloads

        /// <summary>
        /// Gets a list of all workloads for a system and workload set.
        /// </summary>
        /// <param name="systemId">Unique identifier of the system.</param>
        /// <param name="workloadSetName">Name of the workload set.</param>
        /// <returns>200 OK</returns>
        /// <response code="200">Success</response>
        /// <response code="404">Not found</response>
        /// <response code="500">Error</response>
        /// <remarks>
        /// <para>The following query string parameters are required:</para>
        /// <list type="bullet">
        /// <item><description><b>startTime</b>: The minimum start date and time of the data to retrieve. (See Time Format section for usage)</description></item>
        /// <item><description><b>endTime</b>: The maximum start date and time of the data to retrieve. (See Time Format section for usage)</description></item>
        /// </list>
        /// </remarks>
        [Authorize(Policy = "ViewSystems")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/WorkloadSets/{workloadSetName}/[controller]", Name = RouteConstants.GetWorkloadsForSet)]
        [ProducesResponseType(typeof(ResourceCollection<WorkloadViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get(string systemId, [Sanitize]string workloadSetName, WorkloadParameters parameters)
        {
            // A NotFoundException from the service or the factory becomes a 404. Any other
            // exception, including one from Parse, becomes a 500 through ServerError.
            try
            {
                // Binding and attribute validation of WorkloadParameters run before the action. A
                // missing StartTime or EndTime, or an EndTime rejected by GreaterThanEqualTo, ends
                // here as a 400.
                if (!ModelState.IsValid)
                {
                    return BadRequest("Provided options are not valid.", ModelState);
                }

                // Parse runs only after validation has passed, so both times are present.
                IInterval interval = _workloadModelFactory.Parse(parameters);

                WorkloadSet set = await _systemService.GetWorkloadSetForSystemAsync(systemId, workloadSetName, interval);
                // A null set and a thrown NotFoundException both give a 404, with different
                // messages.
                if (set == null)
                {
                    return NotFound($"Workload set '{workloadSetName}' for system '{systemId}' was not found.");
                }

                // A found set without a Workloads list gives a 200 with an empty collection, not a
                // 404.
                IList<Workload> results = set.Workloads ?? new List<Workload>();

                return Ok(_workloadModelFactory.Create(results, systemId, workloadSetName, parameters));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get workloads for workload set '{workloadSetName}' and system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Get the statistical data for a MideNo defined workload by name.
        /// </summary>
        /// <param name="systemId">Unique identifier of the system.</param>
        /// <param name="workloadSetName">Name of the workload set.</param>
        /// <param name="name">Name of the workload.</param>
        /// <returns>200 OK</returns>
        /// <response code="200">Success</response>
        /// <response code="404">Not found</response>
        /// <response code="500">Error</response>
        /// <remarks>
        /// <para>The following query string parameters are required:</para>
        /// <list type="bullet">
        /// <item><description><b>startTime</b>: The minimum start date and time of the data to retrieve. (See Time Format section for usage)</description></item>
        /// <item><description><b>endTime</b>: The maximum start date and time of the data to retrieve. (See Time Format section for usage)</description></item>
        /// </list>
        /// </remarks>
        [Authorize(Policy = "ViewSystems")]
        [HttpGet]
        [Route("Systems/{systemId:guid}/WorkloadSets/{workloadSetName}/[controller]/{name}", Name = RouteConstants.GetWorkloadByName)]
        [ProducesResponseType(typeof(WorkloadViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        [Decode]
        public async Task<IActionResult> GetByName(string systemId, [Sanitize]string workloadSetName, [Sanitize]string name, WorkloadParameters parameters)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest("Provided options are not valid.", ModelState);
                }

                // Parse runs only after validation has passed, so both times are present.
                IInterval interval = _workloadModelFactory.Parse(parameters);

                Workload workload = await _systemService.GetWorkloadAsync(systemId, workloadSetName, name, interval);
                // A null result gives a 404 naming the workload, the set and the system.
                if (workload == null)
                {
                    return NotFound($"Workload '{name}' for workload set '{workloadSetName}' and system '{systemId}' was not found.");
                }

                return Ok(_workloadModelFactory.Create(workload, systemId, workloadSetName, parameters));
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get workload '{name}' for workload set '{workloadSetName}' and system '{systemId}'.", ex);
            }
        }

        #endregion
    }
}
