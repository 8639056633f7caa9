/*
 * Serves reclamation figures from IHreService in four shapes: paged by group, paged by system
 * within one group, the top N entries, and totals. The paged actions validate bound parameters and
 * build PagingConstraints, falling back to the configured page size. The top-N and total actions
 * take no validated input. Each result is wrapped by IModelFactory, and any exception becomes a
 * server error through the base controller.
 */
using System;
using System.Threading.Tasks;
using Hal;
using Hre.Api.ViewModels;
using Hre.Api.ViewModels.Reclamation;
using Hre.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Shared.Api.Configuration;
using Shared.Api.Controllers.Query;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Attributes;
using Core.Exceptions;
using Core.Paging;

namespace Hre.Api.Controllers
{
  [Authorize(Policy = "Hre Api Policy")]
  [Produces("application/hal+json", "application/json")]
  [Consumes("application/json")]
  public class ReclamationController : BaseApiController {
    private readonly IHreService _service;
    private readonly IModelFactory _modelFactory;
    /// <summary>
    /// Taken from the options snapshot at construction; only the paged actions read its PageSize.
    /// </summary>
    private readonly ApiOptions _options;

    protected override ILogger Logger { get; }

    public ReclamationController(IHreService service, IModelFactory modelFactory, IOptionsSnapshot<ApiOptions> options, ILoggerFactory loggerFactory): base(loggerFactory) {
      _service = service ?? throw new ArgumentNullException(nameof(service));
      _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
      _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
      Logger = loggerFactory.CreateLogger<ChargeBackController>();
    }

    /// <summary>
    /// Get Recalamtion By Group
    /// </summary>
    [Authorize(Policy = "ViewHre")]
    [HttpGet]
    [Route("[Controller]/Groups", Name="Hre.GetReclamationByGroup")]
    [ProducesResponseType(200, Type=typeof(ResourceCollection<ReclamationByGroupViewModel>))]
    [ProducesResponseType(500, Type=typeof(ErrorsViewModel))]
    public async Task<IActionResult> GetReclamationByGroup(PagedParameters parameters)
    {
      // This controller has no NotFoundException handling; every exception takes the same server
      // error path.
      try {
        if(ModelState.IsValid)
        {
          // PagedParameters is the shared paging type; an omitted PageSize becomes
          // _options.PageSize.
          var pagingConstraints = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);
          var results = await _service.GetReclamationByGroupAsync(pagingConstraints);
          // Unlike the KPI group actions, only the results reach the factory, not the parameters.
          var model = _modelFactory.Create(results);

          return Ok(model);
        }
        else
        {
          return BadRequest("Provided options are not valid.", ModelState);
        }
      }
      catch (Exception ex) {
        return ServerError($"Failed to get reclamation by group.", ex);
      }
    }

    /// <summary>
    /// Get Recalamtion By System
    /// </summary>
    [Authorize(Policy = "ViewHre")]
    [HttpGet]
    [Route("[Controller]/Groups/{group}/Systems", Name="Hre.GetReclamationBySystem")]
    [ProducesResponseType(200, Type=typeof(ResourceCollection<ReclamationBySystemViewModel>))]
    [ProducesResponseType(500, Type=typeof(ErrorsViewModel))]
    public async Task<IActionResult> GetReclamationBySystem([Sanitize] string group, PagedParameters parameters)
    {
      try {
        if(ModelState.IsValid)
        {
          var pagingConstraints = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);
          // The group comes from the {group} route segment, marked Sanitize, and goes straight to
          // the service along with the paging.
          var results = await _service.GetReclamationBySystemAsync(group, pagingConstraints);
          var model = _modelFactory.Create(results);

          return Ok(model);
        }
        else
        {
          return BadRequest("Provided options are not valid.", ModelState);
        }
      }
      catch (Exception ex) {
        return ServerError($"Failed to get reclamation by system.", ex);
      }
    }

    /// <summary>
    /// Get Recalamtion By TopN
    /// </summary>
    [Authorize(Policy = "ViewHre")]
    [HttpGet]
    [Route("[Controller]/Summary/{topN}", Name="Hre.GetReclamationByTopn")]
    [ProducesResponseType(200, Type=typeof(ResourceCollection<ReclamationByTopnViewModel>))]
    [ProducesResponseType(500, Type=typeof(ErrorsViewModel))]
    public async Task<IActionResult> GetReclamationByTopn(int topN)
    {
      try {
        // Out-of-range counts are replaced rather than rejected: topN=0 or 75 becomes 10, while 1
        // and 50 pass through. A segment that is not an integer binds as 0 and so also becomes 10.
        if(topN < 1 || topN > 50)
        {
          topN = 10;
        }

        var results = await _service.GetReclamationByTopnAsync(topN);
        // The factory gets the adjusted topN, not the raw route value, alongside the results.
        var model = _modelFactory.Create(results, topN);

        return Ok(model);
        
      }
      catch (Exception ex) {
        return ServerError($"Failed to get reclamation by topN.", ex);
      }
    }

    /// <summary>
    /// Get Recalamtion By Total
    /// </summary>
    [Authorize(Policy = "ViewHre")]
    [HttpGet]
    [Route("[Controller]/Totals", Name="Hre.GetReclamationByTotal")]
    [ProducesResponseType(200, Type=typeof(ResourceCollection<ReclamationByTotalViewModel>))]
    [ProducesResponseType(500, Type=typeof(ErrorsViewModel))]
    public async Task<IActionResult> GetReclamationByTotal()
    {
      try {
        // Totals take no paging or filters; the whole set is fetched in one call.
        var results = await _service.GetReclamationByTotaAsync();
        var model = _modelFactory.Create(results);

        return Ok(model);
      }
      catch (Exception ex) {
        return ServerError($"Failed to get reclamation by total.", ex);
      }
    }
  }
}
