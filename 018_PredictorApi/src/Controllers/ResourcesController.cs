using Hal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Predictor.Api.Controllers.Query;
using Predictor.Api.Services;
using Predictor.Api.ViewModels;
using Predictor.Services;
using Shared.Api.Configuration;
using System;
using System.Threading.Tasks;
using Core.Api.Controllers;
using Core.Api.Filters;
using Core.Api.ViewModels;
using Core.Attributes;
using Core.Paging;

namespace Predictor.Api.Controllers
{
    /// <summary>
    /// Both this class policy and the policy on each action must pass, because ASP.NET Core
    /// requires every Authorize policy that applies.
    /// </summary>
    [Authorize(Policy = "Plans Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class ResourcesController : BaseApiController
    {
        private readonly IPredictionService _predictionService;
        private readonly ApiOptions _options;

        private readonly IModelFactory _modelFactory;

        public ResourcesController(IPredictionService predictionService, IModelFactory modelFactory, IOptionsSnapshot<ApiOptions> optionsAccessor, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            // Options are read through Value just below, so a null accessor has to be rejected
            // before that line runs.
            if (optionsAccessor == null) throw new ArgumentNullException(nameof(optionsAccessor));
            _predictionService = predictionService ?? throw new ArgumentNullException(nameof(predictionService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            // IOptionsSnapshot is resolved per request, so the default page size reflects
            // configuration at the time of the request.
            _options = optionsAccessor.Value;
            Logger = loggerFactory.CreateLogger<ResourcesController>();
        }

        /// <summary>
        /// Returns <see cref="Predictor.Models.Results.Workload.Resource">workload resource results</see>
        /// for the requested job, system, workload, and step
        /// </summary>
        /// <param name="jobId">Unique ID for a job</param>
        /// <param name="systemId">Unique ID for a system</param>
        /// <param name="workloadName">Name of the workload</param>
        /// <param name="step">Unique step number for the workload</param>
        /// <param name="parameters">Query parameters like paging, sorting and shaping the response</param>
        /// <returns>List of <see cref="Predictor.Models.Results.Workload.Resource">workload resources</see></returns>
        /// <remarks>
        /// <para>
        /// This is useful when you need detailed utilization information for a resource on a step of a workload.
        /// The `systemId`, `workloadName`, and `step` can be obtained by using provided links in step responses.
        /// </para>
        /// </remarks>
        /// <response code="200">Workload resources</response>
        /// <response code="400">Provided details are invalid</response>
        /// <response code="404">Could not find job, system, workload, or step</response>
        /// <response code="500">Failed to get resources</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet("Jobs/{jobId:int}/Systems/{systemId:guid}/Workloads/{workloadName}/Steps/{step:int}/[controller]", Name = "Predictor.GetWorkloadResources")]
        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(Tags = new[] { "Prediction Results" })]
        [ProducesResponseType(typeof(PagedResourceCollection<WorkloadResourceViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        [Decode]
        public async Task<IActionResult> Get(int jobId, string systemId, [Sanitize]string workloadName, int step, WorkloadResourceParameters parameters)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // A page size given in the query wins. The configured default applies only
                    // when PageSize is null, so an explicit zero is passed on as given.
                    var constraints = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);
                    // A null or empty sort means no sorting constraints. A whitespace-only value
                    // is not empty, so it reaches the constraints as an empty string after
                    // trimming.
                    Core.Sorting.SortingConstraints sortingConstraints = string.IsNullOrEmpty(parameters.Sort) ? null : new Core.Sorting.SortingConstraints(parameters.Sort.Trim());
                    var resources = await _predictionService.GetAllResourcesForStepAsync(jobId, systemId, workloadName, step, constraints, sortingConstraints);
                    return Ok(_modelFactory.Create(resources, jobId, systemId, workloadName, step, parameters));
                }
                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Core.Exceptions.NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                // Route values are echoed in the message so the log shows which lookup failed.
                return ServerError($"Failed to get resources for step '{step}', workload '{workloadName}', system '{systemId}', and job '{jobId}'.", ex);
            }
        }

        protected override ILogger Logger { get; }
    }
}
