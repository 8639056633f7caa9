/*
 * Exposes read and write endpoints for default and per-instance pricing, backed by
 * IConfigurationService. Reads fetch the full list and wrap it with IModelFactory. Writes first
 * check ModelState, convert the incoming edit view model to a domain model with Parse, call the
 * matching service method and return the list it hands back. An empty list from any write counts
 * as a failure: the action throws, and its own catch turns that into a server error, so a write
 * never answers 200 with an empty collection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Hal;
using Hre.Api.ViewModels;
using Hre.Models;
using Hre.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Core.Api.Controllers;
using Core.Api.ViewModels;

namespace Hre.Api.Controllers
{
  /// <summary>
  /// Each action gives its route as a literal template in which the [controller] token becomes
  /// Pricing, e.g. Efficiency/Default/Pricing. Reads also need ViewHre and writes need
  /// EditHrePricing on top of this policy.
  /// </summary>
  [Authorize(Policy = "Hre Api Policy")]
  [Produces("application/hal+json", "application/json")]
  [Consumes("application/json")]
  public class PricingController : BaseApiController {
    private readonly IConfigurationService _service;
    private readonly IModelFactory _modelFactory;

    protected override ILogger Logger { get; }

    /// <summary>
    /// No options are injected because none of these endpoints page their results.
    /// </summary>
    public PricingController(IConfigurationService service, IModelFactory modelFactory, ILoggerFactory loggerFactory) : base(loggerFactory) {
      _service = service ?? throw new ArgumentNullException(nameof(service));
      _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
      Logger = loggerFactory.CreateLogger<PricingController>();
    }

    /// <summary>
    /// Get default pricing.
    /// </summary>
    [Authorize(Policy = "ViewHre")]
    [HttpGet]
    [Route("Efficiency/Default/[controller]", Name = "Hre.GetDefaultPricing")]
    [ProducesResponseType(200, Type = typeof(ResourceCollection<DefaultPricingViewModel>))]
    [ProducesResponseType(500, Type = typeof(ErrorsViewModel))]
    public async Task<IActionResult> GetDefaultPricing() {
      try
      {
        // Default pricing is returned unpaged and unfiltered as one collection.
        IList<DefaultPricing> models = await _service.GetDefaultPricingAsync();
        ResourceCollection<DefaultPricingViewModel> viewModel = _modelFactory.Create(models);

        return Ok(viewModel);
      }
      catch (Exception ex)
      {
        return ServerError("Failed to get default pricing information.", ex);
      }
    }

    /// <summary>
    /// Update default pricing.
    /// </summary>
    [Authorize(Policy = "EditHrePricing")]
    [HttpPut]
    [Route("Efficiency/Default/[controller]", Name = "Hre.UpdateDefaultPricing")]
    [ProducesResponseType(200, Type = typeof(ResourceCollection<DefaultPricingViewModel>))]
    [ProducesResponseType(400, Type = typeof(InvalidInputViewModel))]
    [ProducesResponseType(500, Type = typeof(ErrorsViewModel))]
    public async Task<IActionResult> UpdateDefaultPricing([FromBody] EditDefaultPricingViewModel viewModel) {
      try {
        // When binding or validation of the body fails, Parse is skipped entirely, so the factory
        // only parses bodies that passed validation.
        if (ModelState.IsValid) {
          DefaultPricing model = _modelFactory.Parse(viewModel);
          // The response shows the list the service returns, not the request body echoed back.
          IList<DefaultPricing> models = await _service.UpdateDefaultPricingAsync(model);
          // An empty result is the only failure signal checked here; throwing sends it through the
          // catch below, so it ends in the same ServerError response as any other exception.
          if (models.Count == 0) {
            throw new Exception("See the log for vityl-plans-api for additional information.");
          }
          ResourceCollection<DefaultPricingViewModel> result = _modelFactory.Create(models);

          return Ok(result);
        }
        else {
          return BadRequest("Default pricing is not valid.", ModelState);
        }
      }
      catch (Exception ex) {
        // The empty-result exception and any failure from Parse, the service or the factory all
        // end here.
        return ServerError("Failed to update default pricing information.", ex);
      }
    }

    /// <summary>
    /// Get instance pricing.
    /// </summary>
    [Authorize(Policy = "ViewHre")]
    [HttpGet]
    [Route("Efficiency/Instance/[controller]", Name = "Hre.GetInstancePricing")]
    [ProducesResponseType(200, Type = typeof(ResourceCollection<InstancePricingViewModel>))]
    [ProducesResponseType(500, Type = typeof(ErrorsViewModel))]
    public async Task<IActionResult> GetInstancePricing() {
      try
      {
        // Instance pricing is read in full, with no instance or paging argument.
        IList<InstancePricing> models = await _service.GetInstancePricingAsync();
        ResourceCollection<InstancePricingViewModel> viewModel = _modelFactory.Create(models);

        return Ok(viewModel);
      }
      catch (Exception ex)
      {
        return ServerError("Failed to get instance pricing information.", ex);
      }
    }

    /// <summary>
    /// Update instance pricing.
    /// </summary>
    [Authorize(Policy = "EditHrePricing")]
    [HttpPut]
    [Route("Efficiency/Instance/[controller]", Name = "Hre.UpdateInstancePricing")]
    [ProducesResponseType(200, Type = typeof(ResourceCollection<InstancePricingViewModel>))]
    [ProducesResponseType(400, Type = typeof(InvalidInputViewModel))]
    [ProducesResponseType(500, Type = typeof(ErrorsViewModel))]
    public async Task<IActionResult> UpdateInstancePricing([FromBody] EditInstancePricingViewModel viewModel) {
      try {
        if (ModelState.IsValid) {
          InstancePricing model = _modelFactory.Parse(viewModel);
          // Update, add and delete for instances share one edit view model and one route template;
          // they differ only in HTTP verb and service call.
          IList<InstancePricing> models = await _service.UpdateInstancePricingAsync(model);
          if (models.Count == 0) {
            throw new Exception("See the log for vityl-plans-api for additional information.");
          }
          ResourceCollection<InstancePricingViewModel> result = _modelFactory.Create(models);

          return Ok(result);
        }
        else {
          // Validation failures on the body return the ModelState errors with a message naming
          // instance pricing.
          return BadRequest("Instance pricing is not valid.", ModelState);
        }
      }
      catch (Exception ex) {
        return ServerError("Failed to update instance pricing information.", ex);
      }
    }

    /// <summary>
    /// Insert instance pricing.
    /// </summary>
    [Authorize(Policy = "EditHrePricing")]
    [HttpPost]
    [Route("Efficiency/Instance/[controller]", Name = "Hre.AddInstancePricing")]
    [ProducesResponseType(200, Type = typeof(ResourceCollection<InstancePricingViewModel>))]
    [ProducesResponseType(400, Type = typeof(InvalidInputViewModel))]
    [ProducesResponseType(500, Type = typeof(ErrorsViewModel))]
    public async Task<IActionResult> AddInstancePricing([FromBody] EditInstancePricingViewModel viewModel) {
      try {
        if (ModelState.IsValid) {
          InstancePricing model = _modelFactory.Parse(viewModel);
          // The POST answers 200 with the resulting list, matching its documented response type.
          IList<InstancePricing> models = await _service.AddInstancePricingAsync(model);
          // Same empty-list rule as the update actions.
          if (models.Count == 0) {
            throw new Exception("See the log for vityl-plans-api for additional information.");
          }
          ResourceCollection<InstancePricingViewModel> result = _modelFactory.Create(models);

          return Ok(result);
        }
        else {
          return BadRequest("Instance pricing is not valid.", ModelState);
        }
      }
      catch (Exception ex) {
        return ServerError("Failed to add instance pricing information.", ex);
      }
    }

    /// <summary>
    /// Delete instance pricing for an instance.
    /// </summary>
    [Authorize(Policy = "EditHrePricing")]
    [HttpDelete]
    [Route("Efficiency/Instance/[controller]", Name = "Hre.DeleteInstancePricing")]
    [ProducesResponseType(200, Type = typeof(ResourceCollection<InstancePricingViewModel>))]
    [ProducesResponseType(400, Type = typeof(InvalidInputViewModel))]
    [ProducesResponseType(500, Type = typeof(ErrorsViewModel))]
    public async Task<IActionResult> DeleteInstancePricing([FromBody] EditInstancePricingViewModel viewModel) {
      try {
        if (ModelState.IsValid) {
          // The instance to delete is read from the JSON body of the DELETE request, so clients
          // must send one.
          InstancePricing model = _modelFactory.Parse(viewModel);
          IList<InstancePricing> models = await _service.DeleteInstancePricingAsync(model);
          if (models.Count == 0) {
            throw new Exception("See the log for vityl-plans-api for additional information.");
          }
          ResourceCollection<InstancePricingViewModel> result = _modelFactory.Create(models);

          return Ok(result);
        }
        else {
          return BadRequest("Instance pricing is not valid.", ModelState);
        }
      }
      catch (Exception ex) {
        // Each action's message differs, so the error names which operation failed.
        return ServerError("Failed to delete instance pricing information.", ex);
      }
    }
  }
}
