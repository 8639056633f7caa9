using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Extensions;
using Core.Filtering;
using Core.Sorting;
using Hal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Predictor.Api.Controllers.Query;
using Predictor.Api.ViewModels.Plan;
using Predictor.Models.Plan;
using Predictor.Services;
using System;
using System.Threading.Tasks;

namespace Predictor.Api.Controllers
{
    /// <summary>
    /// Provides actions to work with prediction plans.
    /// </summary>
    [Authorize(Policy = "Plans Api Policy")]
    [Route("[controller]", Name = "Predictor.Plans")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class PlansController : BaseApiController
    {
        private readonly IPlanService _service;
        private readonly IPlanModelFactory _modelFactory;

        /// <summary>
        /// Initializes a new instance of <see cref="PlansController"/> class.
        /// </summary>
        /// <param name="service">Service to work with plans.</param>
        /// <param name="modelFactory">Factory to work with view models.</param>
        /// <param name="loggerFactory">Error logging service.</param>
        /// <exception cref="ArgumentNullException"><paramref name="service"/>,
        /// <paramref name="modelFactory"/> or <paramref name="loggerFactory"/> is <c>null</c>.</exception>
        public PlansController(IPlanService service, IPlanModelFactory modelFactory, ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            // Dependencies are checked at once, so a missing registration fails when the
            // controller is built rather than on a request.
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            // Logger is get-only and can only be set here; its category is this controller's type.
            Logger = loggerFactory.CreateLogger<PlansController>();
        }

        /// <summary>
        /// Gets the list of plans.
        /// </summary>
        /// <response code="200">List of prediction plans is returned as a result of the operation.</response>
        /// <response code="400">If provided options are not valid.</response>
        /// <response code="500">If some unexpected server error occurred while processing the request.</response>
        /// <returns>List of plans that match specified parameters.</returns>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet]
        [ProducesResponseType(typeof(ResourceCollection<PredictionPlanOverviewViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get(PredictionPlanParameters parameters)
        {
            try
            {
                // Invalid query options never reach the service and are answered with 400 carrying
                // the model state errors.
                if (ModelState.IsValid)
                {
                    var filteringConstraints = _modelFactory.Parse<PredictionPlanOverviewViewModel>(parameters);
                    // A null or empty Sort gives null constraints instead of parsing an empty
                    // string, leaving the order to the service.
                    var sortingConstraints = string.IsNullOrEmpty(parameters.Sort) ? null : new SortingConstraints(parameters.Sort);

                    var plans = await _service.FindAsync(filteringConstraints, sortingConstraints);
                    return Ok(_modelFactory.Create(plans, parameters));
                }

                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Exception e)
            {
                // Any exception, including one from parsing the filter or sort, ends here as 500.
                return ServerError("Failed to get prediction plans.", e);
            }
        }

        /// <summary>
        /// Gets prediction plan with the specified identifier.
        /// </summary>
        /// <param name="id">Identifier of the prediction plan to get.</param>
        /// <response code="200">Prediction plan is returned as a result of the operation.</response>
        /// <response code="404">If prediction plan with the specified identifier was not found.</response>
        /// <response code="400">If provided options are not valid.</response>
        /// <response code="500">If some unexpected server error occurred while processing the request.</response>
        /// <returns>Prediction plan matching the specified identifier.</returns>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet("{id:int}", Name = "Predictor.PlansById")]
        [ProducesResponseType(typeof(PredictionPlanViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get(int id)
        {
            try
            {
                // A missing plan comes back as null here, unlike Delete, where the service reports
                // it as a failure result.
                var plan = await _service.FindPlanByIdAsync(id);
                if (plan is null)
                {
                    return NotFound($"Prediction plan '{id}' was not found.");
                }

                return Ok(_modelFactory.Create(plan));
            }
            catch (Exception e)
            {
                return ServerError($"Failed to get prediction plan '{id}'.", e);
            }
        }

        /// <summary>
        /// Creates a new prediction plan.
        /// </summary>
        /// <param name="viewModel">Prediction plan to create.</param>
        /// <response code="201">Prediction plan is successfully created.</response>
        /// <response code="400">If provided prediction plan is not valid.</response>
        /// <response code="409">If specified prediction plan already exists.</response>
        /// <response code="500">If some unexpected server error occurred while processing the request.</response>
        [Authorize(Policy = "EditPlans")]
        [HttpPost]
        [ProducesResponseType(typeof(PredictionPlanViewModel), 201)]
        [ProducesResponseType(typeof(ErrorViewModel), 409)]
        [ProducesResponseType(typeof(ErrorViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Post([FromBody] EditPredictionPlanViewModel viewModel)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // Only a valid request reaches the factory; the plan is created from the
                    // parsed model, not from the view model.
                    var model = _modelFactory.Parse(viewModel);
                    var result = await _service.CreatePlanAsync(model);
                    if (result.Succeeded)
                    {
                        // model.Id is read after CreatePlanAsync has finished, so the location
                        // carries whatever identifier the model holds once creation is done.
                        return CreatedAtRoute("Predictor.PlansById", new { controller = "Plans", id = model.Id }, _modelFactory.Create(model));
                    }

                    // Checked only after success: an existing plan gives 409, and every other
                    // failure falls through to 400 with the service errors.
                    if (result.IsAlreadyExistsFailure())
                    {
                        return AlreadyExists($"Prediction plan '{model.Name}' already exists.", result.Errors);
                    }

                    return BadRequest($"Prediction plan could not be created.", result.Errors);
                }

                return BadRequest("Provided prediction plan is not valid.", ModelState);
            }
            catch (Exception e)
            {
                // Exceptions thrown while parsing or saving become 500; only results the service
                // returns map to 400 or 409.
                return ServerError("Failed to create prediction plan.", e);
            }
        }

        /// <summary>
        /// Updates the specified prediction plan.
        /// </summary>
        /// <param name="id">Identifier of the prediction plan to update.</param>
        /// <param name="viewModel">Prediction plan to update.</param>
        /// <response code="200">Prediction plan is successfully updated.</response>
        /// <response code="400">If provided prediction plan is not valid.</response>
        /// <response code="404">If prediction plan with the specified identifier was not found.</response>
        /// <response code="409">If prediction plan with such name already exists.</response>
        /// <response code="500">If some unexpected server error occurred while processing the request.</response>
        [Authorize(Policy = "EditPlans")]
        [HttpPut("{id:int}", Name = "Predictor.PlansById")]
        [ProducesResponseType(typeof(PredictionPlanViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 409)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Put(int id, [FromBody] EditPredictionPlanViewModel viewModel)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // The plan is looked up first, so an unknown id yields 404 before anything is
                    // parsed or written.
                    var plan = await _service.FindPlanByIdAsync(id);
                    if (plan is null)
                    {
                        return NotFound($"Prediction plan '{id}' was not found.");
                    }

                    // The stored plan is handed to the factory with the request, so the update is
                    // built from both.
                    var model = _modelFactory.Parse(viewModel, plan);
                    var result = await _service.UpdatePlanAsync(model);

                    if (result.Succeeded)
                    {
                        return Ok(_modelFactory.Create(model));
                    }

                    // Every failed update ends as 400 whatever its reason, since no other failure
                    // kind is checked here.
                    return BadRequest($"Prediction plan could not be updated.", result.Errors);
                }

                return BadRequest("Provided prediction plan is not valid.", ModelState);
            }
            catch (Exception e)
            {
                return ServerError($"Failed to update prediction plan '{id}'.", e);
            }
        }

        /// <summary>
        /// Deletes prediction plan with the specified identifier.
        /// </summary>
        /// <param name="id">Identifier of the prediction plan to delete.</param>
        /// <response code="200">Prediction plan is deleted.</response>
        /// <response code="404">If prediction plan with the specified identifier was not found.</response>
        /// <response code="400">If specified prediction plan is referenced by prediction jobs, set, itemsets or forecast definitions and could not be removed.</response>
        /// <response code="500">If some unexpected server error occurred while processing the request.</response>
        [Authorize(Policy = "EditPlans")]
        [HttpDelete("{id:int}", Name = "Predictor.PlansById")]
        [ProducesResponseType(typeof(void), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Delete(int id)
        {
            try
            {
                // There is no lookup before deleting; the service decides whether the plan exists
                // and reports it through the result.
                var result = await _service.DeletePlanByIdAsync(id);
                if (result.Succeeded)
                {
                    // Success returns 200 with no body.
                    return Ok();
                }

                // Checked after success: not-found gives 404, and any other failure, such as the
                // plan still being referenced, gives 400.
                if (result.IsNotFoundFailure())
                {
                    return NotFound($"Prediction plan '{id}' was not found.");
                }

                return BadRequest($"Prediction plan '{id}' could not be deleted.", result.Errors);
            }
            catch (Exception e)
            {
                // Exceptions from the service become 500, with the plan id in the message.
                return ServerError($"Failed to delete prediction plan '{id}'.", e);
            }
        }

        /// <summary>
        /// Gets object that is used to logs exception that occurs in the controller.
        /// </summary>
        protected override ILogger Logger { get; }
    }
}
