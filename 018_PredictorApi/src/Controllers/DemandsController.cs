/*
 * Provides get-by-id, filtered listing, create, update and delete endpoints for demands under the
 * Demands route. Each action follows the same path: validate the bound input, convert it through
 * the demand model factory, call the demand calendar service, and map the outcome to a view model
 * or an error response. Reads require the ViewPlans policy and writes the EditPlans policy, on top
 * of the class-level policy. Each action catches every exception and answers through ServerError,
 * so no exception leaves an action unhandled.
 */
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Extensions;
using Hal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Predictor.Api.Controllers.Query;
using Predictor.Api.ViewModels.Calendar;
using Predictor.Services;
using System;
using System.Threading.Tasks;

namespace Predictor.Api.Controllers
{
  [Authorize(Policy = "Plans Api Policy")]
  [Route("[controller]", Name = "Predictor.Demands")]
  [Produces("application/hal+json", "application/json")]
  [Consumes("application/json")]
  public class DemandsController : BaseApiController
  {
    /// <summary>
    /// The service owns persistence and lookups, and the factory owns every conversion between view
    /// models and service models in both directions.
    /// </summary>
    private readonly IDemandCalendarService _service;
    private readonly IDemandModelFactory _modelFactory;

    protected override ILogger Logger { get; }

    public DemandsController(
      IDemandCalendarService service,
      IDemandModelFactory modelFactory,
      ILoggerFactory loggerFactory
    ) : base(loggerFactory)
    {
      // Null dependencies are rejected at construction so that no action has to guard against
      // them.
      _service = service ?? throw new ArgumentNullException(nameof(service));
      _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
      Logger = loggerFactory.CreateLogger<PlansController>();
    }

    /// <summary>
    /// The int route constraint means a non-numeric id never matches this action, so that case
    /// never reaches the try block.
    /// </summary>
    [Authorize(Policy = "ViewPlans")]
    [HttpGet("{id:int}", Name = "Predictor.DemandById")]
    [ProducesResponseType(typeof(DemandViewModel), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> Get(int id)
    {
      try
      {
        var model = await _service.FindDemandByIdAsync(id);
        // A null result from the service is the only not-found signal here. Otherwise the stored
        // demand is mapped straight to a DemandViewModel.
        if (model is null)
          return NotFound($"Demand '{id}' was not found.");
        return Ok(_modelFactory.Create(model));
      }
      catch (Exception error)
      {
        return ServerError($"Failed to get demand '{id}'.", error);
      }
    }

    [Authorize(Policy = "ViewPlans")]
    [HttpGet]
    [ProducesResponseType(typeof(ResourceCollection<DemandViewModel>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> Get(DemandParameters parameters)
    {
      try
      {
        // Validation covers the query parameters as bound. Invalid options return 400 with the
        // model state instead of reaching the service.
        if (ModelState.IsValid)
        {
          // Filter constraints and sort order are parsed separately from the same parameters
          // object. The parameters are passed again to Create, so the returned collection is built
          // with the request's own options.
          var constraints = _modelFactory.Parse(parameters);
          var sorting = _modelFactory.ParseSort(parameters);

          var results = await _service.FindAsync(constraints, sorting);
          return Ok(_modelFactory.Create(results, parameters));
        }
        else
          return BadRequest("Provided options are not valid.", ModelState);
      }
      catch (Exception error)
      {
        return ServerError("Failed to get demands.", error);
      }
    }

    [Authorize(Policy = "EditPlans")]
    [HttpPost]
    [ProducesResponseType(typeof(DemandViewModel), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> Post([FromBody] EditDemandViewModel viewModel)
    {
      try
      {
        if (ModelState.IsValid)
        {
          // The view model is parsed into a new service model with no existing demand as source,
          // unlike Put.
          var model = _modelFactory.Parse(viewModel);
          var result = await _service.CreateDemandAsync(model);
          // The Location header and body are built from the parsed model, not from a value
          // returned by the service. They therefore carry whatever Id that model holds after
          // CreateDemandAsync completes.
          if (result.Succeeded)
            return CreatedAtRoute("Predictor.DemandById", new { controller = "Demands", id = model.Id }, _modelFactory.Create(model));

          // A duplicate demand answers 409 with the demand name. Every other failed result falls
          // through to 400 with the service errors.
          if (result.IsAlreadyExistsFailure())
            return AlreadyExists($"Demand '{model.Name}' already exists.", result.Errors);

          return BadRequest("Demand could not be created.", result.Errors);
        }
        else
          return BadRequest("Provided demand is not valid.", ModelState);
      }
      catch (Exception error)
      {
        return ServerError("Failed to create demand.", error);
      }
    }

    [Authorize(Policy = "EditPlans")]
    [HttpPut("{id:int}", Name = "Predictor.DemandById")]
    [ProducesResponseType(typeof(DemandViewModel), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> Put(int id, [FromBody] EditDemandViewModel viewModel)
    {
      try
      {
        if (ModelState.IsValid)
        {
          // The stored demand is loaded first, so a missing id gives 404 before any parsing. Parse
          // then receives that stored demand as its source alongside the view model.
          var source = await _service.FindDemandByIdAsync(id);
          if (source is null)
            return NotFound($"Demand '{id}' was not found.");

          var model = _modelFactory.Parse(viewModel, source);
          // Every unsuccessful update result becomes 400 with the service errors. On success the
          // response body is the updated model mapped back.
          var result = await _service.UpdateDemandAsync(model);
          if (result.Succeeded)
            return Ok(_modelFactory.Create(model));

          return BadRequest("Demand could not be updated.", result.Errors);
        }
        else
          return BadRequest("Provided demand is not valid.", ModelState);
      }
      catch (Exception error)
      {
        return ServerError($"Failed to update demand '{id}'.", error);
      }
    }

    [Authorize(Policy = "EditPlans")]
    [HttpDelete("{id:int}", Name = "Predictor.DemandById")]
    [ProducesResponseType(typeof(void), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> Delete(int id)
    {
      try
      {
        // Delete does not look the demand up beforehand. Not-found is read from the service's
        // failure result, and IsNotFoundFailure separates a 404 from other failures, which become
        // 400.
        var result = await _service.DeleteDemandByIdAsync(id);
        if (result.Succeeded)
          return Ok();

        if (result.IsNotFoundFailure())
          return NotFound($"Demand '{id}' was not found.");

        return BadRequest($"Demand '{id}' could not be deleted.", result.Errors);
      }
      catch (Exception error)
      {
        // The id is included in the message so logged failures can be matched to the request.
        return ServerError($"Failed to delete demand '{id}'.", error);
      }
    }
  }
}
