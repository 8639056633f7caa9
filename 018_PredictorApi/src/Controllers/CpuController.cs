using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Attributes;
using Core.Exceptions;
using Core.Extensions;
using Core.Filter;
using Core.Filtering;
using Core.Paging;
using Core.Sorting;
using Hal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Predictor.Api.Controllers.Query;
using Predictor.Api.ViewModels;
using Predictor.Api.ViewModels.Hardware;
using Predictor.Models.Hardware;
using Predictor.Services;
using Shared.Api.Configuration;
using Shared.Extensions;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Threading.Tasks;

namespace Predictor.Api.Controllers
{
    /// <summary>
    /// Used to manage cpu definitions.
    /// </summary>
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    [Authorize(Policy = "Plans Api Policy")]
    public class CpuController : BaseApiController
    {
        private readonly IPredictionService _predictionService;
        private readonly IHardwareDefinitionService _hardwareService;
        /// <summary>
        /// Holds the options value read at construction; only PageSize is used, as the default page
        /// size for listings.
        /// </summary>
        private readonly ApiOptions _options;
        private readonly IModelFactory _modelFactory;
        private readonly IHardwareModelFactory _hardwareModelFactory;


        /// <summary>
        /// Initializes a new instance of the <see cref="CpuController"/> class.
        /// </summary>
        public CpuController(IPredictionService predictionService, IHardwareDefinitionService hardwareService, IHardwareModelFactory hardwareModelFactory, IModelFactory modelFactory, IOptionsSnapshot<ApiOptions> optionsAccessor, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            // Checked on its own because .Value is read below; otherwise a null would surface as
            // NullReferenceException, not ArgumentNullException.
            if (optionsAccessor == null)
            {
                throw new ArgumentNullException(nameof(optionsAccessor));
            }

            _predictionService = predictionService ?? throw new ArgumentNullException(nameof(predictionService));
            _hardwareService = hardwareService ?? throw new ArgumentNullException(nameof(hardwareService));
            _hardwareModelFactory = hardwareModelFactory ?? throw new ArgumentNullException(nameof(hardwareModelFactory));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            // IOptionsSnapshot is scoped per request, so this value reflects configuration for the
            // current request.
            _options = optionsAccessor.Value;

            Logger = loggerFactory.CreateLogger<CpuController>();
        }


        /// <summary>
        /// Gets the specified CPU service data.
        /// </summary>
        /// <param name="jobId">The ID of the job to get CPU service data for.</param>
        /// <param name="systemId">The ID of the system to get CPU service data for.</param>
        /// <param name="metricName">The name describing the type of utilization to get.</param>
        /// <returns>The result of trying to get service data for the specified job and system.</returns>
        /// <response code="200">Returns the requested service data.</response>
        /// <response code="404">If a metric with the specified name could not be found.</response>
        /// <response code="500">If an unexpected error occurred.</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [Route("Jobs/{jobId:int}/Systems/{systemId:guid}/Groups/CPUbyWL/Metrics/{metricName}", Name = "Predictor.GetCpuResults")]
        [SwaggerOperation(Tags = new[] { "Prediction Results" })]
        [ProducesResponseType(typeof(CpuResultViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get(int jobId, string systemId, [Sanitize] string metricName)
        {
            // Catch order matters: NotFoundException gives 404 and must precede the Exception
            // catch, which makes anything else a 500.
            try
            {
                // Invalid binding, including metricName with its Sanitize attribute, returns 400
                // before the metric check or any service call.
                if (ModelState.IsValid)
                {
                    // there is only 1 hardware result
                    if (!metricName.Equals("Busy", StringComparison.OrdinalIgnoreCase))
                    {
                        // Any metric other than Busy, compared ignoring case, gets 404 without a
                        // service call; "busy" and "BUSY" both pass, "Idle" does not.
                        return NotFound($"Metric '{metricName}' for group '{"CPUbyWL"}', system '{systemId}', and job '{jobId}' was not found.");
                    }

                    // The guid route constraint means only GUID-shaped systemId values reach this
                    // action, though the value is passed on as the raw string.
                    var result = await _predictionService.FindCpuAsync(jobId, systemId);
                    if (result == null)
                    {
                        // A null result gets the same 404 text as an unknown metric, so callers
                        // cannot tell which check failed.
                        return NotFound($"Metric '{metricName}' for group '{"CPUbyWL"}', system '{systemId}', and job '{jobId}' was not found.");
                    }

                    var resultViewModel = _modelFactory.Create(result, jobId, systemId);
                    return Ok(resultViewModel);
                }
                else
                {
                    return BadRequest("Provided options are not valid.", ModelState);
                }
            }
            catch (NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                // The group name is a literal here and in the route, so changing the route segment
                // means changing these messages too.
                return ServerError($"Failed to get metric '{metricName}' for group '{"CPUbyWL"}', system '{systemId}', and job '{jobId}'.", ex);
            }
        }

        /// <summary>
        /// Gets all the valid cpu definitions.
        /// </summary>
        /// <param name="parameters">The options for querying cpu definitions.</param>
        /// <returns>The result of trying to get the cpu definitions.</returns>
        /// <response code="200">Returns the cpu definitions.</response>
        /// <response code="400">If the provided options are invalid.</response>
        /// <response code="500">If an unexpected error occurred.</response>
        [Authorize(Policy = "ViewHardware")]
        [HttpGet]
        [Route("Hardware/[controller]", Name = "Predictor.GetAllCpuDefinitions")]
        [SwaggerOperation(Tags = new[] { "Hardware" })]
        [ProducesResponseType(typeof(PagedResourceCollection<CpuDefinitionOverviewViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetDefinitions(GetHardwareDefinitionParameters parameters)
        {
            try
            {
                // Invalid binding returns 400 with the ModelState errors and never reaches the
                // service.
                if (ModelState.IsValid)
                {
                    // An omitted PageSize falls back to configuration; for example, no pageSize
                    // with a configured PageSize of 25 gives PagingConstraints(Page, 25).
                    var paging = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);
                    // Filter parsing is typed by CpuDefinitionViewModel and CpuDefinition, while
                    // list items are declared as CpuDefinitionOverviewViewModel; an invalid filter
                    // raises InvalidFilterException, a 400.
                    var filtering = _hardwareModelFactory.Parse<CpuDefinitionViewModel, CpuDefinition>(parameters);
                    var sorting = _hardwareModelFactory.Parse(parameters);

                    IPagedList<CpuDefinition> cpuDefinitions = await _hardwareService.FindCpuDefinitionsAsync(paging, filtering, sorting);
                    return Ok(_hardwareModelFactory.Create(cpuDefinitions, parameters));
                }
                else
                {
                    return BadRequest("Provided options are not valid.", ModelState);
                }
            }
            catch (InvalidFilterException ex)
            {
                // The single exception is wrapped in an array to fit the errors-collection form of
                // BadRequest.
                return BadRequest("Provided filter options are not valid.", new[] { ex });
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get cpu definitions.", ex);
            }
        }

        /// <summary>
        /// Gets the specified cpu definition.
        /// </summary>
        /// <param name="id">The ID of the cpu definition to be retrieved.</param>
        /// <returns>The result of trying to get the specified cpu.</returns>
        /// <response code="200">Returns the cpu definition.</response>
        /// <response code="404">If the cpu or group was not found.</response>
        /// <response code="500">If an unexpected error occurred.</response>
        [Authorize(Policy = "ViewHardware")]
        [HttpGet]
        [Route("Hardware/[controller]/{id:long}", Name = "Predictor.GetCpuDefinitionById")]
        [SwaggerOperation(Tags = new[] { "Hardware" })]
        [ProducesResponseType(typeof(CpuDefinitionViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetDefinition(long id)
        {
            try
            {
                var cpu = await _hardwareService.FindCpuDefinitionByIdAsync(id);
                // A null lookup is the only 404 case here; any thrown exception becomes a 500.
                if (cpu == null)
                {
                    return NotFound($"Cpu definition '{id}' was not found.");
                }

                return Ok(_hardwareModelFactory.Create(cpu));
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get cpu definition '{id}'.", ex);
            }
        }

        /// <summary>
        /// Creates a new cpu definition.
        /// </summary>
        /// <param name="viewModel">The cpu definition view model to create.</param>
        /// <returns>The result of trying to create the cpu definition.</returns>
        /// <response code="201">Returns the cpu definition.</response>
        /// <response code="409">If an cpu definition with the same name already exists.</response>
        /// <response code="400">If the cpu definition is invalid.</response>
        /// <response code="500">If an unexpected error occurred.</response>
        [Authorize(Policy = "EditHardware")]
        [HttpPost]
        [Route("Hardware/[controller]", Name = "Predictor.CreateCpuDefinition")]
        [SwaggerOperation(Tags = new[] { "Hardware" })]
        [ProducesResponseType(typeof(CpuDefinitionViewModel), 201)]
        [ProducesResponseType(typeof(ErrorsViewModel), 409)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Post([FromBody] EditCpuDefinitionInputViewModel viewModel)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // No existing definition is passed, so the model is built from the input
                    // alone.
                    var model = _hardwareModelFactory.Parse(viewModel, null);
                    var result = await _hardwareService.CreateCpuDefinitionAsync(model);
                    if (result.Succeeded)
                    {
                        // The body returned is built from the parsed model, not re-read after the
                        // create.
                        return CreatedAtRoute("Predictor.GetCpuDefinitionById",
                            new { id = model.Id }, _hardwareModelFactory.Create(model));
                    }
                    else if (result.IsAlreadyExistsFailure())
                    {
                        // An already-exists failure becomes 409 and is checked before the general
                        // case; any other failure falls through to 400 with the service errors.
                        return AlreadyExists($"Cpu definition '{model.Name}' already exists.", result.Errors);
                    }

                    return BadRequest("Cpu definition could not be created.", result.Errors);
                }
                else
                {
                    return BadRequest("Cpu definition is not valid.", ModelState);
                }
            }
            catch (Exception ex)
            {
                return ServerError("Failed to create cpu definition.", ex);
            }
        }

        /// <summary>
        /// Updates the specified cpu definition.
        /// </summary>
        /// <param name="id">The ID of the cpu to be updated.</param>
        /// <param name="viewModel">The cpu definition view model that will be used to update.</param>
        /// <returns>The result of trying to update the specified cpu definition.</returns>
        /// <response code="200">Returns the cpu definition.</response>
        /// <response code="404">If the cpu or group was not found.</response>
        /// <response code="400">If the cpu definition is invalid.</response>
        /// <response code="500">If an unexpected error occurred.</response>
        [Authorize(Policy = "EditHardware")]
        [HttpPut("Hardware/[controller]/{id:long}", Name = "Predictor.UpdateCpuDefinition")]
        [SwaggerOperation(Tags = new[] { "Hardware" })]
        [ProducesResponseType(typeof(CpuDefinitionViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Put(long id, [FromBody] EditCpuDefinitionInputViewModel viewModel)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    var existing = await _hardwareService.FindCpuDefinitionByIdAsync(id);
                    // Definitions that are not user-defined get the same 404 as missing ones, so
                    // they cannot be edited here and callers cannot tell the two apart.
                    if (existing == null || !existing.IsUserDefined)
                    {
                        return NotFound($"Cpu definition '{id}' was not found.");
                    }

                    // The stored definition is passed to Parse together with the input; the update
                    // then saves the model Parse returns.
                    var model = _hardwareModelFactory.Parse(viewModel, existing);
                    var result = await _hardwareService.UpdateCpuDefinitionAsync(model);
                    if (result.Succeeded)
                    {
                        // The response reflects the parsed model, not a fresh read after the
                        // update.
                        return Ok(_hardwareModelFactory.Create(model));
                    }
                    else
                    {
                        return BadRequest("Cpu definition could not be updated.", result.Errors);
                    }
                }
                else
                {
                    return BadRequest("Cpu definition is not valid.", ModelState);
                }
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to update cpu definition '{id}'.", ex);
            }
        }

        /// <summary>
        /// Attempts to delete the specified cpu definition.
        /// </summary>
        /// <param name="id">The ID of the cpu definition to be deleted.</param>
        /// <returns>The result of trying to delete the specified cpu definition.</returns>
        /// <response code="200">If delete succeeded.</response>
        /// <response code="404">If the cpu definition was not found.</response>
        /// <response code="400">If the cpu definition could not be deleted.</response>
        /// <response code="500">If an unexpected error occurred.</response>
        [Authorize(Policy = "EditHardware")]
        [HttpDelete("Hardware/[controller]/{id:long}", Name = "Predictor.DeleteCpuDefinition")]
        [SwaggerOperation(Tags = new[] { "Hardware" })]
        [ProducesResponseType(typeof(void), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Delete(long id)
        {
            try
            {
                // Unlike Put, no lookup or IsUserDefined check runs here; the response depends
                // only on the result of the delete call.
                var result = await _hardwareService.DeleteCpuDefinitionAsync(id);
                if (result.Succeeded)
                {
                    return Ok();
                }
                else if (result.IsNotFoundFailure())
                {
                    // A not-found failure gives 404; every other failure gives 400 with the
                    // service errors.
                    return NotFound($"Cpu definition '{id}' was not found.");
                }
                else
                {
                    return BadRequest($"Cpu definition '{id}' could not be deleted.", result.Errors);
                }
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to delete cpu definition '{id}'.", ex);
            }
        }

        /// <inheritdoc />
        protected override ILogger Logger { get; }
    }
}
