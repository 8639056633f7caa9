/*
 * Exposes create, read, update and delete endpoints for instance hardware definitions under the
 * Hardware/Instances route: a paged, filtered and sorted list, a lookup by numeric id, create,
 * update and delete. Requests pass from model binding into the hardware model factory, which turns
 * query parameters or input view models into paging, filter and sort constraints or into domain
 * definitions. The hardware service does the work and returns either data or a result object. That
 * result's Succeeded flag and failure kind choose between 200 or 201, 400, 404 and 409. Page size
 * falls back to the configured ApiOptions value when omitted, and any unexpected exception becomes
 * a 500 through ServerError.
 */
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Extensions;
using Core.Filter;
using Core.Paging;
using Hal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Predictor.Api.Controllers.Query;
using Predictor.Api.ViewModels;
using Predictor.Api.ViewModels.Hardware;
using Predictor.Services;
using Shared.Api.Configuration;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Threading.Tasks;

namespace Predictor.Api.Controllers
{
    /// <summary>
    /// Controller for viewing instance hardware definitions.
    /// </summary>
    [Authorize(Policy = "Plans Api Policy")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class InstancesController : BaseApiController
    {
        #region Fields

        /// <summary>
        /// Runs the queries and changes; create, update and delete return a result whose Succeeded
        /// flag and failure checks drive the HTTP response.
        /// </summary>
        private readonly IHardwareDefinitionService _hardwareService;
        /// <summary>
        /// Configuration copied at construction; the only value read from it is PageSize, used as
        /// the fallback page size for listings.
        /// </summary>
        private readonly ApiOptions _options;
        /// <summary>
        /// Works in both directions: it turns query parameters and input models into constraints or
        /// domain definitions, and turns domain data back into view models.
        /// </summary>
        private readonly IHardwareModelFactory _hardwareModelFactory;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InstancesController"/> class with the specified arguments.
        /// </summary>
        /// <param name="hardwareService"><see cref="IHardwareDefinitionService"/> for managing hardware definitions.</param>
        /// <param name="hardwareModelFactory"><see cref="IHardwareModelFactory"/> for creating hardware view models.</param>
        /// <param name="optionsAccessor"><see cref="ApiOptions"/> for configuring behavior of the api.</param>
        /// <param name="loggerFactory"><see cref="ILoggerFactory"/> for creating loggers.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="hardwareService"/> is null.
        /// Thrown if <paramref name="hardwareModelFactory"/> is null.
        /// Thrown if <paramref name="optionsAccessor"/> is null.
        /// Thrown if <paramref name="loggerFactory"/> is null.
        /// </exception>
        public InstancesController(IHardwareDefinitionService hardwareService, IHardwareModelFactory hardwareModelFactory, IOptionsSnapshot<ApiOptions> optionsAccessor, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            // Checked explicitly because the accessor's Value, not the accessor itself, is what
            // gets stored below.
            if (optionsAccessor is null)
            {
                throw new ArgumentNullException(nameof(optionsAccessor));
            }
            _hardwareService = hardwareService ?? throw new ArgumentNullException(nameof(hardwareService));
            _hardwareModelFactory = hardwareModelFactory ?? throw new ArgumentNullException(nameof(hardwareModelFactory));
            // IOptionsSnapshot is computed per request scope, so this copy reflects configuration
            // as of the current request and is kept for the controller instance's lifetime.
            _options = optionsAccessor.Value;
            Logger = loggerFactory.CreateLogger<InstancesController>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the logger for this controller.
        /// </summary>
        protected override ILogger Logger { get; }

        #endregion

        #region Methods

        #region Definitions

        /// <summary>
        /// Gets a paged list of instance definitions.
        /// </summary>
        /// <param name="parameters"><see cref="GetHardwareDefinitionParameters"/> specified as query parameters in the URL.</param>
        [Authorize(Policy = "ViewHardware")]
        [HttpGet("Hardware/[controller]", Name = "Predictor.GetAllInstanceDefinitions")]
        [SwaggerOperation(Tags = new[] { "Hardware" })]
        [ProducesResponseType(typeof(PagedResourceCollection<InstanceDefinitionOverviewViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetDefinitions(GetHardwareDefinitionParameters parameters)
        {
            try
            {
                // Page size comes from the query when given and otherwise from
                // ApiOptions.PageSize. For example, with PageSize omitted and a configured value
                // of 25, pages hold 25 items. Page is passed through as bound.
                if (ModelState.IsValid)
                {
                    // Create Constraints
                    var pagingConstraints = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);
                    // Filtering and sorting constraints are both derived from the same bound
                    // parameters object; the filter overload takes the view-model type and the
                    // domain model type as type arguments.
                    var filteringConstraints = _hardwareModelFactory.Parse<InstanceDefinitionViewModel, Models.Hardware.InstanceDefinition>(parameters);
                    var sortingConstraints = _hardwareModelFactory.Parse(parameters);

                    // Execute
                    var definitions = await _hardwareService.FindInstanceDefinitionsAsync(pagingConstraints, filteringConstraints, sortingConstraints);

                    // Return
                    return Ok(_hardwareModelFactory.Create(definitions, parameters));
                }
                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (InvalidFilterException ex)
            {
                // The exception is wrapped in a one-element array and used as the error list.
                // Filter problems therefore get a 400 and do not fall into the 500 branch.
                return BadRequest("Provided filter options are not valid.", new[] { ex });
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get instance definitions.", ex);
            }
        }

        /// <summary>
        /// Gets details for a instance definition by its unique identifier.
        /// </summary>
        /// <param name="id">The unique identifier of the instance definition.</param>
        [Authorize(Policy = "ViewHardware")]
        [HttpGet("Hardware/[controller]/{id:long}", Name = "Predictor.GetInstanceDefinitionById")]
        [SwaggerOperation(Tags = new[] { "Hardware" })]
        [ProducesResponseType(typeof(InstanceDefinitionViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetDefinition(long id)
        {
            try
            {
                // No ModelState check is needed, since the long route constraint makes id numeric
                // before the action runs. Unlike Put, a definition is returned whether or not it
                // is user-defined.
                var definition = await _hardwareService.FindInstanceDefinitionByIdAsync(id);

                // Validate exists
                if (definition is null)
                {
                    return NotFound($"Instance definition '{id}' was not found.");
                }

                // Return
                return Ok(_hardwareModelFactory.Create(definition));
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get instance definition '{id}'.", ex);
            }
        }

        /// <summary>
        /// Creates a new instance definition.
        /// </summary>
        /// <param name="viewModel"><see cref="EditInstanceDefinitionInputViewModel"/> containing the instance definition to create.</param>
        [Authorize(Policy = "EditHardware")]
        [HttpPost("Hardware/[controller]", Name = "Predictor.CreateInstanceDefinition")]
        [SwaggerOperation(Tags = new[] { "Hardware" })]
        [ProducesResponseType(typeof(InstanceDefinitionViewModel), 201)]
        [ProducesResponseType(typeof(ErrorsViewModel), 409)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Post([FromBody] EditInstanceDefinitionInputViewModel viewModel)
        {
            try
            {
                // On invalid input no definition is built and nothing is created; otherwise the
                // factory receives null as the current definition, where Put supplies the stored
                // one.
                if (ModelState.IsValid)
                {
                    // Verify
                    var definition = _hardwareModelFactory.Parse(viewModel, null);

                    // Execute
                    var result = await _hardwareService.CreateInstanceDefinitionAsync(definition);

                    // On success the response is 201 with a Location header for the
                    // GetInstanceDefinitionById route. That header is filled with definition.Id as
                    // read after the create call, and the body is built from the same definition
                    // object.
                    if (result.Succeeded)
                    {
                        // Return
                        return CreatedAtRoute("Predictor.GetInstanceDefinitionById", new { controller = "Instances", id = definition.Id }, _hardwareModelFactory.Create(definition));
                    }
                    else if (result.IsAlreadyExistsFailure())
                    {
                        // An already-exists failure is separated from other failures, so
                        // duplicates surface as 409 rather than 400.
                        return AlreadyExists($"Instance definition '{definition.Name}' already exists.", result.Errors);
                    }
                    // Any other failed result becomes a 400 that carries the service's errors.
                    return BadRequest("Instance definition could not be created.", result.Errors);
                }
                return BadRequest("Instance definition is not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to create instance definition.", ex);
            }
        }

        /// <summary>
        /// Updates a instance definition.
        /// </summary>
        /// <param name="id">The unique identifier of the instance definition to update.</param>
        /// <param name="viewModel"><see cref="EditInstanceDefinitionInputViewModel"/> containing the changes to the instance definition.</param>
        [Authorize(Policy = "EditHardware")]
        [HttpPut("Hardware/[controller]/{id:long}", Name = "Predictor.UpdateInstanceDefinition")]
        [SwaggerOperation(Tags = new[] { "Hardware" })]
        [ProducesResponseType(typeof(InstanceDefinitionViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Put(long id, [FromBody] EditInstanceDefinitionInputViewModel viewModel)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // Verify exists
                    var current = await _hardwareService.FindInstanceDefinitionByIdAsync(id);
                    // Definitions whose IsUserDefined flag is false are reported as 404 exactly
                    // like missing ones. Only user-defined definitions can be updated here, and
                    // callers cannot tell the two cases apart.
                    if (current is null || !current.IsUserDefined)
                    {
                        return NotFound($"Instance definition '{id}' was not found.");
                    }

                    // Verify patch
                    var definition = _hardwareModelFactory.Parse(viewModel, current);

                    // Execute
                    var result = await _hardwareService.UpdateInstanceDefinitionAsync(definition);

                    // The definition sent to the update is built from the input together with the
                    // loaded current one, and the response body comes from it. Unlike Post there
                    // is no already-exists branch, so any failed result, whatever its kind,
                    // becomes a 400.
                    if (result.Succeeded)
                    {
                        // Return
                        return Ok(_hardwareModelFactory.Create(definition));
                    }
                    return BadRequest("Instance definition could not be updated.", result.Errors);
                }
                return BadRequest("Instance definition is not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to update instance definition '{id}'.", ex);
            }
        }

        /// <summary>
        /// Deletes an instance definition.
        /// </summary>
        /// <param name="id">The unique identifier of the instance definition to delete.</param>
        [Authorize(Policy = "EditHardware")]
        [HttpDelete("Hardware/[controller]/{id:long}", Name = "Predictor.DeleteInstanceDefinition")]
        [SwaggerOperation(Tags = new[] { "Hardware" })]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Delete(long id)
        {
            // The controller makes no existence or IsUserDefined check before deleting; the
            // service result alone decides between 200, 404 and 400.
            try
            {
                // Execute
                var result = await _hardwareService.DeleteInstanceDefinitionAsync(id);

                // Return
                if (result.Succeeded)
                {
                    // Success returns 200 with no body, matching the untyped response declaration
                    // above.
                    return Ok();
                }
                else if (result.IsNotFoundFailure())
                {
                    return NotFound($"Instance definition '{id}' was not found.");
                }
                else
                {
                    // Failures other than not-found become a 400 with the service's errors
                    // attached.
                    return BadRequest($"Instance definition '{id}' could not be deleted.", result.Errors);
                }
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to delete instance definition '{id}'.", ex);
            }
        }
        #endregion
        #endregion
    }
}
