/*
 * Exposes one POST endpoint that builds a new prediction plan from a set of demands. The bound
 * view model is checked against model state, converted by the plan model factory, and passed to
 * the demand plan service. The service result then picks the response: 201 pointing at the plan's
 * own route, 409 for an existing plan, 400 for any other failure, and ServerError when anything
 * throws.
 */
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Predictor.Api.ViewModels.Plan;
using Predictor.Services;
using System;
using System.Threading.Tasks;

namespace Predictor.Api.Controllers
{
  /// <summary>
  /// The class-level policy covers every action here. Like the demand and hardware controllers,
  /// Post also requires the edit policy.
  /// </summary>
  [Authorize(Policy = "Plans Api Policy")]
  [Route("[controller]", Name = "Predictor.PlansByDemand")]
  [Produces("application/hal+json", "application/json")]
  [Consumes("application/json")]
  public class DemandPlansController : BaseApiController
  {
    private readonly IDemandPlanService _service;
    private readonly IPlanModelFactory _modelFactory;

    protected override ILogger Logger { get; }

    public DemandPlansController(
      IDemandPlanService service,
      IPlanModelFactory modelFactory,
      ILoggerFactory loggerFactory
    ) : base(loggerFactory)
    {
      // Missing dependencies fail when the controller is constructed rather than on the first
      // request.
      _service = service ?? throw new ArgumentNullException(nameof(service));
      _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
      // The logger category is this controller, overriding the abstract Logger the base class
      // uses.
      Logger = loggerFactory.CreateLogger<DemandPlansController>();
    }

    [HttpPost]
    [Authorize(Policy = "EditPlans")]
    [ProducesResponseType(typeof(PredictionPlanViewModel), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
    public async Task<IActionResult> Post([FromBody] DemandPlanViewModel viewModel)
    {
      try
      {
        if (ModelState.IsValid)
        {
          // Parsing runs only after model-state validation has passed, so the factory always
          // receives a bound, annotation-valid view model.
          var model = _modelFactory.Parse(viewModel);
          var result = await _service.CreatePlanFromDemandsAsync(model);
          // On success the Location header targets the route named Predictor.PlansById on the
          // Plans controller. It uses the Id of the plan the service returned, and the body is
          // that same plan mapped back through the factory.
          if (result.Succeeded)
            return CreatedAtRoute("Predictor.PlansById", new { controller = "Plans", id = result.Value.Id }, _modelFactory.Create(result.Value));
          else
          {
            // Already-exists failures are singled out so a duplicate plan answers 409 with the
            // plan name in the message. Every other failure becomes 400 with the service errors
            // attached.
            if (result.IsAlreadyExistsFailure())
              return AlreadyExists($"Prediction plan '{model.Name}' already exists.", result.Errors);
            else
              return BadRequest("Prediction plan could not be created.", result.Errors);
          }
        }
        else
          return BadRequest("Provided demand plan is not valid.", ModelState);
      }
      catch (Exception error)
      {
        // Exceptions from parsing, the service call or mapping all end here and are answered
        // through ServerError, which the attributes declare as a 500 with an ErrorsViewModel.
        return ServerError("Failed to create prediction plan.", error);
      }
    }
  }
}
