using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Extensions;
using Core.Filter;
using Core.Filtering;
using Core.Paging;
using Hal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Predictor.Api.Controllers.Query;
using Predictor.Api.ViewModels.Hardware;
using Predictor.Models.Hardware;
using Predictor.Services;
using Shared.Api.Configuration;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Threading.Tasks;

namespace Predictor.Api.Controllers
{
	/// <summary>
	/// Used to manage controller definitions.
	/// </summary>
	[Produces("application/hal+json", "application/json")]
	[Consumes("application/json")]
	[Authorize(Policy = "Plans Api Policy")]
	public class ControllersController : BaseApiController
	{
		private readonly IHardwareDefinitionService _hardwareService;
		/// <summary>
		/// Holds the options value read at construction; only PageSize is used, as the default page
		/// size for listings.
		/// </summary>
		private readonly ApiOptions _options;
		private readonly IHardwareModelFactory _hardwareModelFactory;


		/// <summary>
		/// Initializes a new instance of the <see cref="ControllersController"/> class.
		/// </summary>
		public ControllersController(IHardwareDefinitionService hardwareService, IHardwareModelFactory hardwareModelFactory,
			IOptionsSnapshot<ApiOptions> optionsAccessor, ILoggerFactory loggerFactory)
			: base(loggerFactory)
		{
			// Checked on its own because .Value is read below, which would otherwise throw
			// NullReferenceException instead of ArgumentNullException.
			if (optionsAccessor == null)
			{
				throw new ArgumentNullException(nameof(optionsAccessor));
			}

			_hardwareService = hardwareService ?? throw new ArgumentNullException(nameof(hardwareService));
			_hardwareModelFactory = hardwareModelFactory ?? throw new ArgumentNullException(nameof(hardwareModelFactory));
			// IOptionsSnapshot is scoped per request, so each request's controller sees
			// configuration as it stood for that request.
			_options = optionsAccessor.Value;

			Logger = loggerFactory.CreateLogger<ControllersController>();
		}


		/// <summary>
		/// Gets all the valid controller definitions.
		/// </summary>
		/// <param name="parameters">The options for querying controller definitions.</param>
		/// <returns>The result of trying to get the controller definitions.</returns>
		/// <response code="200">Returns the controller definitions.</response>
		/// <response code="404">If controller definitions could not be found.</response>
		/// <response code="500">If an unexpected error occurred.</response>
		[Authorize(Policy = "ViewHardware")]
		[HttpGet]
		[Route("Hardware/[controller]", Name = "Predictor.GetAllControllerDefinitions")]
		[SwaggerOperation(Tags = new[] { "Hardware" })]
		[ProducesResponseType(typeof(PagedResourceCollection<ControllerDefinitionViewModel>), 200)]
		[ProducesResponseType(typeof(ErrorViewModel), 404)]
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
					// Filter parsing is typed by ControllerDefinitionViewModel and
					// ControllerDefinition; an invalid filter raises InvalidFilterException, which
					// becomes a 400 rather than a 500.
					var filtering = _hardwareModelFactory.Parse<ControllerDefinitionViewModel, ControllerDefinition>(parameters);
					var sorting = _hardwareModelFactory.Parse(parameters);

					var definitions = await _hardwareService.FindControllerDefinitionsAsync(paging, filtering, sorting);
					return Ok(_hardwareModelFactory.Create(definitions, parameters));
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
				return ServerError("Failed to get controller definitions.", ex);
			}
		}

		/// <summary>
		/// Gets the specified controller definition.
		/// </summary>
		/// <param name="id">The ID of the controller definition to be retrieved.</param>
		/// <returns>The result of trying to get the specified controller definition.</returns>
		/// <response code="200">Returns the controller definition.</response>
		/// <response code="404">If the controller definition could not be found.</response>
		/// <response code="500">If an unexpected error occurred.</response>
		[Authorize(Policy = "ViewHardware")]
		[HttpGet]
		[Route("Hardware/[controller]/{id:long}", Name = "Predictor.GetControllerDefinitionById")]
		[SwaggerOperation(Tags = new[] { "Hardware" })]
		[ProducesResponseType(typeof(ControllerDefinitionViewModel), 200)]
		[ProducesResponseType(typeof(ErrorViewModel), 404)]
		[ProducesResponseType(typeof(ErrorsViewModel), 500)]
		public async Task<IActionResult> GetDefinition(long id)
		{
			try
			{
				var controller = await _hardwareService.FindControllerDefinitionByIdAsync(id);
				// A null lookup is the only 404 case here; any thrown exception becomes a 500.
				if (controller == null)
				{
					return NotFound($"Controller definition '{id}' was not found.");
				}

				return Ok(_hardwareModelFactory.Create(controller));
			}
			catch (Exception ex)
			{
				return ServerError($"Failed to get controller definition '{id}'.", ex);
			}
		}

		/// <summary>
		/// Creates a new controller definition.
		/// </summary>
		/// <param name="viewModel">The controller definition view model to create.</param>
		/// <returns>The result of trying to create the controller definition.</returns>
		/// <response code="201">Returns the controller definition.</response>
		/// <response code="409">If an controller definition with the same name already exists.</response>
		/// <response code="400">If the controller definition is invalid.</response>
		/// <response code="500">If an unexpected error occurred.</response>
		[Authorize(Policy = "EditHardware")]
		[HttpPost]
		[Route("Hardware/[controller]", Name = "Predictor.CreateControllerDefinition")]
		[SwaggerOperation(Tags = new[] { "Hardware" })]
		[ProducesResponseType(typeof(ControllerDefinitionViewModel), 201)]
		[ProducesResponseType(typeof(ErrorsViewModel), 409)]
		[ProducesResponseType(typeof(InvalidInputViewModel), 400)]
		[ProducesResponseType(typeof(ErrorsViewModel), 500)]
		public async Task<IActionResult> Post([FromBody] EditControllerDefinitionInputViewModel viewModel)
		{
			try
			{
				if (ModelState.IsValid)
				{
					// No existing definition is passed, so the model is built from the input
					// alone.
					var model = _hardwareModelFactory.Parse(viewModel, null);
					var result = await _hardwareService.CreateControllerDefinitionAsync(model);
					if (result.Succeeded)
					{
						// The body returned is built from the parsed model, not re-read after the
						// create.
						return CreatedAtRoute("Predictor.GetControllerDefinitionById",
							new { id = model.Id }, _hardwareModelFactory.Create(model));
					}
					else if (result.IsAlreadyExistsFailure())
					{
						// An already-exists failure becomes 409 and is checked before the general
						// case; any other failure falls through to 400 with the service errors.
						return AlreadyExists($"Controller definition '{model.Name}' already exists.", result.Errors);
					}

					return BadRequest("Controller definition could not be created.", result.Errors);
				}
				else
				{
					return BadRequest("Controller definition is not valid.", ModelState);
				}
			}
			catch (Exception ex)
			{
				return ServerError("Failed to create controller definition.", ex);
			}
		}

		/// <summary>
		/// Updates the specified controller definition.
		/// </summary>
		/// <param name="id">The ID of the controller to be updated.</param>
		/// <param name="viewModel">The controller definition view model that will be used to update.</param>
		/// <returns>The result of trying to update the specified controller definition.</returns>
		/// <response code="200">Returns the controller definition.</response>
		/// <response code="404">If the controller was not found.</response>
		/// <response code="400">If the controller definition is invalid.</response>
		/// <response code="500">If an unexpected error occurred.</response>
		[Authorize(Policy = "EditHardware")]
		[HttpPut("Hardware/[controller]/{id:long}", Name = "Predictor.UpdateControllerDefinition")]
		[SwaggerOperation(Tags = new[] { "Hardware" })]
		[ProducesResponseType(typeof(ControllerDefinitionViewModel), 200)]
		[ProducesResponseType(typeof(ErrorViewModel), 404)]
		[ProducesResponseType(typeof(InvalidInputViewModel), 400)]
		[ProducesResponseType(typeof(ErrorsViewModel), 500)]
		public async Task<IActionResult> Put(long id, [FromBody] EditControllerDefinitionInputViewModel viewModel)
		{
			try
			{
				if (ModelState.IsValid)
				{
					var existing = await _hardwareService.FindControllerDefinitionByIdAsync(id);
					// Definitions that are not user-defined get the same 404 as missing ones, so
					// they cannot be edited here and callers cannot tell the two apart.
					if (existing == null || !existing.IsUserDefined)
					{
						return NotFound($"Controller definition '{id}' was not found.");
					}

					// The stored definition is passed to Parse together with the input; the update
					// then saves the model Parse returns.
					var model = _hardwareModelFactory.Parse(viewModel, existing);
					var result = await _hardwareService.UpdateControllerDefinitionAsync(model);
					if (result.Succeeded)
					{
						// The response reflects the parsed model, not a fresh read after the
						// update.
						return Ok(_hardwareModelFactory.Create(model));
					}
					else
					{
						return BadRequest("Controller definition could not be updated.", result.Errors);
					}
				}
				else
				{
					return BadRequest("Controller definition is not valid.", ModelState);
				}
			}
			catch (Exception ex)
			{
				return ServerError($"Failed to update controller definition '{id}'.", ex);
			}
		}

		/// <summary>
		/// Attempts to delete the specified controller definition.
		/// </summary>
		/// <param name="id">The ID of the controller definition to be deleted.</param>
		/// <returns>The result of trying to delete the specified controller definition.</returns>
		/// <response code="200">If delete succeeded.</response>
		/// <response code="404">If the controller definition was not found.</response>
		/// <response code="400">If the controller definition could not be deleted.</response>
		/// <response code="500">If an unexpected error occurred.</response>
		[Authorize(Policy = "EditHardware")]
		[HttpDelete("Hardware/[controller]/{id:long}", Name = "Predictor.DeleteControllerDefinition")]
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
				var result = await _hardwareService.DeleteControllerDefinitionAsync(id);
				if (result.Succeeded)
				{
					return Ok();
				}
				else if (result.IsNotFoundFailure())
				{
					// A not-found failure gives 404; every other failure gives 400 with the
					// service errors.
					return NotFound($"Controller definition '{id}' was not found.");
				}
				else
				{
					return BadRequest($"Controller definition '{id}' could not be deleted.", result.Errors);
				}
			}
			catch (Exception ex)
			{
				return ServerError($"Failed to delete controller definition '{id}'.", ex);
			}
		}

		/// <inheritdoc />
		protected override ILogger Logger { get; }
	}
}
