using Hal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Predictor.Api.Controllers.Query;
using Predictor.Api.Services;
using Predictor.Api.ViewModels;
using Predictor.Services;
using System;
using System.Threading.Tasks;
using Core.Api.Controllers;
using Core.Api.Filters;
using Core.Api.ViewModels;
using Core.Attributes;

namespace Predictor.Api.Controllers
{
    /// <summary>
    /// All step endpoints need ViewPlans on top of the class-wide policy.
    /// </summary>
    [Authorize(Policy = "Plans Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class StepsController : BaseApiController
    {
        private readonly IPredictionService _predictionService;
        private readonly IModelFactory _modelFactory;

        public StepsController(IPredictionService predictionService, IModelFactory modelFactory, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            _predictionService = predictionService ?? throw new ArgumentNullException(nameof(predictionService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            Logger = loggerFactory.CreateLogger<StepsController>();
        }

        /// <summary>
        /// Retrieves a list of all steps for a particular workload result
        /// </summary>
        /// <param name="jobId">Unique ID of a job</param>
        /// <param name="systemId">Unique ID of a system</param>
        /// <param name="workloadName">Workload name with the job and system</param>
        /// <param name="parameters">Query parameters to customize the output of the request</param>
        /// <returns>Prediction result step collection</returns>
        /// <remarks>
        /// <para>
        /// Each item in the collection contains a self link to the step.
        /// </para>
        /// </remarks>
        /// <response code="200">Workload step results collection</response>
        /// <response code="400">Provided details are invalid</response>
        /// <response code="500">Failed to get results steps</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet, Route("Jobs/{jobId:int}/Systems/{systemId:guid}/Workloads/{workloadName}/[controller]", Name = "Predictor.GetWorkloadResultSteps")]
        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(Tags = new[] { "Prediction Results" })]
        [ProducesResponseType(typeof(ResourceCollection<WorkloadStepViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        [Decode]
        public async Task<IActionResult> Get(int jobId, string systemId, [Sanitize]string workloadName, WorkloadStepParameters parameters)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // A missing job, system or workload is reported by the service throwing
                    // NotFoundException, handled below. An empty step list is returned as 200.
                    var steps = await _predictionService.FindWorkloadStepsAsync(jobId, systemId, workloadName);
                    // Parameters only shape the response and links. They are not passed to the
                    // service query.
                    return Ok(_modelFactory.Create(steps, jobId, systemId, workloadName, parameters));
                }

                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Core.Exceptions.NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get steps for workload '{workloadName}', system '{systemId}', and job '{jobId}'.", ex);
            }
        }

        /// <summary>
        /// Returns the step details for a particular result step number
        /// </summary>
        /// <param name="jobId">Unique ID of the job</param>
        /// <param name="systemId">Unique ID of system</param>
        /// <param name="workloadName">Name of the workload</param>
        /// <param name="step">The step number for the result</param>
        /// <returns>Detailed result for the step</returns>
        /// <response code="200">Workload step results</response>
        /// <response code="404">Could not find job, system, workload, or step</response>
        /// <response code="500">Failed to get step</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet, Route("Jobs/{jobId:int}/Systems/{systemId:guid}/Workloads/{workloadName}/[controller]/{step:int}", Name = "Predictor.GetWorkloadResultStepByNumber")]
        [Swashbuckle.AspNetCore.Annotations.SwaggerOperation(Tags = new[] { "Prediction Results" })]
        [ProducesResponseType(typeof(WorkloadStepDetailsViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        [Decode]
        public async Task<IActionResult> GetByNumber(int jobId, string systemId, [Sanitize]string workloadName, int step)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    var result = await _predictionService.FindWorkloadStepAsync(jobId, systemId, workloadName, step);
                    if (result == null)
                    {
                        return NotFound($"Step '{step}' for workload '{workloadName}', system '{systemId}', and job '{jobId}' was not found.");
                    }

                    // This overload takes workloadName before jobId and systemId, unlike the list
                    // overload above. Keep the argument order as written.
                    return Ok(_modelFactory.Create(result, workloadName, jobId, systemId));
                }
                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Core.Exceptions.NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get step '{step}' for workload '{workloadName}', system '{systemId}', and job '{jobId}'.", ex);
            }
        }

        protected override ILogger Logger { get; }
    }
}
