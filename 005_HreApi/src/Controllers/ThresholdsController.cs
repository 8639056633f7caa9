/*
 * Returns the KPI thresholds held by IConfigurationService as one unpaged HAL collection built by
 * IModelFactory; any exception becomes a server error.
 */
using System;
using System.Threading.Tasks;
using Hal;
using Hre.Api.ViewModels;
using Hre.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Core.Api.Controllers;
using Core.Api.ViewModels;

namespace Hre.Api.Controllers
{
  /// <summary>
  /// The [controller] token in the action route makes its path Thresholds; callers need both this
  /// policy and ViewHre.
  /// </summary>
  [Authorize(Policy = "Hre Api Policy")]
  [Produces("application/hal+json", "application/json")]
  [Consumes("application/json")]
  public class ThresholdsController : BaseApiController {
    /// <summary>
    /// Same service type as the pricing endpoints use.
    /// </summary>
    private readonly IConfigurationService _service;
    private readonly IModelFactory _modelFactory;

    protected override ILogger Logger { get; }

    public ThresholdsController(IConfigurationService service, IModelFactory modelFactory, ILoggerFactory loggerFactory) : base(loggerFactory) {
      _service = service ?? throw new ArgumentNullException(nameof(service));
      _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
      Logger = loggerFactory.CreateLogger<ThresholdsController>();
    }

    /// <summary>
    /// Get KPI thresholds.
    /// </summary>
    [Authorize(Policy = "ViewHre")]
    [HttpGet]
    [Route("[controller]", Name = "Hre.GetKpiThresholds")]
    [ProducesResponseType(200, Type=typeof(ResourceCollection<ThresholdViewModel>))]
    [ProducesResponseType(500, Type = typeof(ErrorsViewModel))]
    public async Task<IActionResult> Get() {
      try
      {
        // The action takes no input, so there is no ModelState check before the service call.
        var models = await _service.GetKpiThresholdsAsync();
        var viewModel = _modelFactory.Create(models);

        return Ok(viewModel);
      }
      catch (Exception ex)
      {
        // Covers failures from both the service call and the factory.
        return ServerError("Failed to get thresholds.", ex);
      }
    }
  }
}
