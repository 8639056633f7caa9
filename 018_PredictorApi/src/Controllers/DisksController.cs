/*
 * Serves hardware disk definitions under Hardware/Disks: a paged, filtered and sorted list, lookup
 * by id, and create, update and delete. The hardware model factory converts each request into
 * paging, filter, sort or domain models, the hardware definition service handles them, and the
 * factory maps the results back to view models. When the caller omits a page size, it falls back
 * to the configured API options. Only definitions marked as user defined can be updated through
 * this controller. Outcomes are reported as 400, 404, 409 or 500, depending on the service result
 * or the exception thrown.
 */
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Extensions;
using Core.Filter;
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
using Shared;
using Shared.Api.Configuration;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Threading.Tasks;

namespace Predictor.Api.Controllers
{
  /// <summary>
  /// No class-level route is set here, so each action declares its own full Hardware/Disks path
  /// together with a route name.
  /// </summary>
  [Authorize(Policy = "Plans Api Policy")]
  [Produces("application/hal+json", "application/json")]
  [Consumes("application/json")]
  public class DisksController : BaseApiController
  {
    private readonly IHardwareDefinitionService _hardwareService;
    private readonly IHardwareModelFactory _hardwareModelFactory;
    /// <summary>
    /// This is read once in the constructor from an IOptionsSnapshot, so the values stay fixed for
    /// this controller instance, which ASP.NET Core creates per request.
    /// </summary>
    private readonly ApiOptions _options;

    protected override ILogger Logger { get; }

    public DisksController(
      IHardwareDefinitionService hardwareService,
      IOptionsSnapshot<ApiOptions> optionsAccessor,
      IHardwareModelFactory hardwareModelFactory,
      ILoggerFactory loggerFactory
    ) : base(loggerFactory)
    {
      // The accessor is checked explicitly because its Value is read right away during
      // construction.
      if (optionsAccessor is null)
        throw new ArgumentNullException(nameof(optionsAccessor));
      _hardwareService = hardwareService ?? throw new ArgumentNullException(nameof(hardwareService));
      _hardwareModelFactory = hardwareModelFactory ?? throw new ArgumentNullException(nameof(hardwareModelFactory));
      _options = optionsAccessor.Value;

      Logger = loggerFactory.CreateLogger<CpuController>();
    }

    [Authorize(Policy = "ViewHardware")]
    [HttpGet]
    [Route("Hardware/[controller]", Name = "Predictor.GetAllDiskDefinitions")]
    [SwaggerOperation(Tags = new[] { "Hardware" })]
    [ProducesResponseType(typeof(PagedResourceCollection<DiskDefinitionViewModel>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetDefinitions(GetHardwareDefinitionParameters parameters)
    {
      try
      {
        if (ModelState.IsValid)
        {
          // A missing PageSize falls back to the configured default. For example, Page 2 with no
          // PageSize and an options PageSize of 25 gives constraints built from page 2 and size
          // 25.
          var pageConstraints = new Core.Paging.PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);
          // The generic overload, typed by the view model and the domain model, yields the filter
          // constraints. The non-generic overload below yields the sort order from the same
          // parameters.
          var filterConstraints = _hardwareModelFactory.Parse<DiskDefinitionViewModel, DiskDefinition>(parameters);
          var sortConstraints = _hardwareModelFactory.Parse(parameters);
          var results = await _hardwareService.FindDiskDefinitionsAsync(pageConstraints, filterConstraints, sortConstraints);
          return Ok(_hardwareModelFactory.Create(results, parameters));
        }
        else
          return BadRequest("Provided options are not valid.", ModelState);
      }
      catch (InvalidFilterException filterError)
      {
        // Anything in the try block may throw InvalidFilterException. It is caught ahead of the
        // general handler, so the caller gets 400 with that exception as the error list instead of
        // a 500.
        return BadRequest("Provided filter options are not valid.", new InvalidFilterException[] { filterError });
      }
      catch (Exception error)
      {
        return ServerError("Failed to get disk definitions.", error);
      }
    }

    [Authorize(Policy = "ViewHardware")]
    [HttpGet]
    [Route("Hardware/[controller]/{id:long}", Name = "Predictor.GetDiskDefinitionById")]
    [SwaggerOperation(Tags = new[] { "Hardware" })]
    [ProducesResponseType(typeof(CpuDefinitionViewModel), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> GetDefinition(long id)
    {
      try
      {
        var definition = await _hardwareService.FindDiskDefinitionByIdAsync(id);
        // Lookup by id returns any stored definition, whether or not it is user defined, and a
        // null result becomes 404.
        if (definition is null)
          return NotFound($"Disk definition '{id}' was not found.");
        return Ok(_hardwareModelFactory.Create(definition));
      }
      catch (Exception error)
      {
        return ServerError($"Failed to get disk definition '{id}'.", error);
      }
    }

    [Authorize(Policy = "EditHardware")]
    [HttpPost]
    [Route("Hardware/[controller]", Name = "Predictor.CreateDiskDefinition")]
    [SwaggerOperation(Tags = new[] { "Hardware" })]
    [ProducesResponseType(typeof(DiskDefinitionViewModel), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(InvalidInputViewModel), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> Post([FromBody] EditDiskDefinitionInputViewModel viewModel)
    {
      try
      {
        if (ModelState.IsValid)
        {
          var model = _hardwareModelFactory.Parse(viewModel);
          var result = await _hardwareService.CreateDiskDefinitionAsync(model);
          // The Location header uses the id-lookup route with the id from the parsed model. The
          // body is that same model mapped back to a view model.
          if (result.Succeeded)
            return CreatedAtRoute("Predictor.GetDiskDefinitionById", new { controller = "Disks", Id = model.Id }, _hardwareModelFactory.Create(model));

          // A duplicate name is reported as 409, and other failures go to 400 with the service's
          // errors.
          if (result.IsAlreadyExistsFailure())
            return AlreadyExists($"Disk definition '{model.Name}' already exists.", result.Errors);

          return BadRequest("Disk definition could not be created.", result.Errors);
        }
        else
          return BadRequest("Disk definition is not valid.", ModelState);
      }
      catch (Exception error)
      {
        return ServerError("Failed to create disk definition.", error);
      }
    }

    [Authorize(Policy = "EditHardware")]
    [HttpPut]
    [Route("Hardware/[controller]/{id:long}", Name = "Predictor.UpdateDiskDefinition")]
    [SwaggerOperation(Tags = new[] { "Hardware" })]
    [ProducesResponseType(typeof(DiskDefinitionViewModel), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(InvalidInputViewModel), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> Put(long id, [FromBody] EditDiskDefinitionInputViewModel viewModel)
    {
      try
      {
        if (ModelState.IsValid)
        {
          var source = await _hardwareService.FindDiskDefinitionByIdAsync(id);
          // A definition not marked as user defined gets the same 404 as a missing one, so this
          // action neither changes built-in definitions nor reveals that they exist.
          if (source is null || !source.IsUserDefined)
            return NotFound($"Disk definition '{id}' was not found.");

          // Parse applies the incoming values onto the loaded source definition before it is sent
          // to the service.
          var model = _hardwareModelFactory.Parse(viewModel, source);
          var result = await _hardwareService.UpdateDiskDefinitionAsync(model);
          if (result.Succeeded)
            return Ok(_hardwareModelFactory.Create(model));
          else
            return BadRequest("Disk definition could not be updated.", result.Errors);
        }
        else
          return BadRequest("Disk definition is not valid.", ModelState);
      }
      catch (Exception error)
      {
        return ServerError($"Failed to update disk definition '{id}'.", error);
      }
    }

    [Authorize(Policy = "EditHardware")]
    [HttpDelete]
    [Route("Hardware/[controller]/{id:long}", Name = "Predictor.DeleteDiskDefinition")]
    [SwaggerOperation(Tags = new[] { "Hardware" })]
    [ProducesResponseType(typeof(void), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> Delete(long id)
    {
      try
      {
        // No lookup or user-defined check happens here, so whether the definition exists is judged
        // only from the service result.
        var result = await _hardwareService.DeleteDiskDefinitionAsync(id);
        if (result.Succeeded)
          return Ok();

        if (result.IsNotFoundFailure())
          return NotFound($"Disk definition '{id}' was not found.");

        return BadRequest($"Disk definition '{id}' could not be deleted.", result.Errors);
      }
      catch (Exception error)
      {
        return ServerError($"Failed to delete disk definition '{id}'.", error);
      }
    }
  }
}
