/*
 * Serves paged KPI system listings: efficiency and health for the systems of one group, and health
 * across all systems. Each action validates bound parameters and builds PagingConstraints, falling
 * back to the configured page size. It then queries IHreService with search text and a type filter
 * and has IModelFactory wrap the results. The group-scoped actions turn a NotFoundException into a
 * 404 carrying its message; other exceptions become a server error whose message names the group.
 */
using System;
using System.Threading.Tasks;
using Hal;
using Hre.Api.Controllers.Query;
using Hre.Api.ViewModels;
using Hre.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Shared.Api.Configuration;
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
  public class SystemsController : BaseApiController {
    private readonly IHreService _service;
    private readonly IModelFactory _modelFactory;
    /// <summary>
    /// Snapshot value captured at construction; it provides the default page size for all three
    /// actions.
    /// </summary>
    private readonly ApiOptions _options;

    protected override ILogger Logger { get; }

    public SystemsController(IHreService service, IModelFactory modelFactory, IOptionsSnapshot<ApiOptions> options, ILoggerFactory loggerFactory) : base(loggerFactory) {
      _service = service ?? throw new ArgumentNullException(nameof(service));
      _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
      _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
      Logger = loggerFactory.CreateLogger<GroupsController>();
    }

    /// <summary>
    /// Get KPI system efficiency for group.
    /// </summary>
    [Authorize(Policy = "ViewHre")]
    [HttpGet]
    [Route("Efficiency/Groups/{group}/[controller]", Name = "Hre.GetKpiEfficiencyGroupSystems")]
    [ProducesResponseType(200, Type=typeof(ResourceCollection<ViewModels.SystemEfficiencyViewModel>))]
    [ProducesResponseType(500, Type = typeof(ErrorsViewModel))]
    public async Task<IActionResult> GetSystemEfficiencyForGroup([Sanitize] string group, GetEfficiencySystemsParameters parameters) {
      try
      {
        if (ModelState.IsValid)
        {
          // E.g. Page=2 with no PageSize gives constraints of page 2 and _options.PageSize items.
          PagingConstraints pagingConstraints = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);

          // The route's group, the search text and the single optional efficiency mode all go to
          // the service along with the paging.
          var results = await _service.GetSystemEfficiencyForGroupAsync(group, pagingConstraints, parameters.SearchQuery, parameters.TypeFilter);

          var model = _modelFactory.Create(results, group, parameters);

          return Ok(model);
        }
        else
        {
          return BadRequest("Provided options are not valid.", ModelState);
        }
      }
      catch (NotFoundException ex)
      {
        // This clause must come before the general catch, since C# rejects a catch clause that an
        // earlier one already covers; the exception's message becomes the 404 body.
        return NotFound(ex.Message);
      }
      catch (Exception ex)
      {
        // The group value is interpolated into the error message.
        return ServerError($"Failed to get Kpi system efficiency for group '{group}'.", ex);
      }
    }

    /// <summary>
    /// Get KPI system health.
    /// </summary>
    [Authorize(Policy = "ViewHre")]
    [HttpGet]
    [Route("Health/[controller]", Name = "Hre.GetKpiHealthSystems")]
    [ProducesResponseType(200, Type=typeof(ResourceCollection<ViewModels.SystemHealthViewModel>))]
    [ProducesResponseType(500, Type = typeof(ErrorsViewModel))]
    public async Task<IActionResult> GetHealthSystems(GetHealthSystemsParameters parameters) {
      try
      {
        if (ModelState.IsValid)
        {
          // This action has no group, so the service receives only paging, search text and the
          // health type filter.
          PagingConstraints pagingConstraints = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);

          var groups = await _service.GetSystemHealthAsync(pagingConstraints, parameters.SearchQuery, parameters.TypeFilter);

          // With no group, the factory receives just the results and the parameters.
          var model = _modelFactory.Create(groups, parameters);

          return Ok(model);
        }
        else
        {
          return BadRequest("Provided options are not valid.", ModelState);
        }
      }
      catch (Exception ex)
      {
        // There is no NotFoundException branch here, so every failure, including one of that type,
        // ends in a server error.
        return ServerError("Failed to get Kpi system health.", ex);
      }
    }

    /// <summary>
    /// Get KPI system health for group.
    /// </summary>
    [Authorize(Policy = "ViewHre")]
    [HttpGet]
    [Route("Health/Groups/{group}/[controller]", Name = "Hre.GetKpiHealthGroupSystems")]
    [ProducesResponseType(200, Type=typeof(ResourceCollection<ViewModels.SystemHealthViewModel>))]
    [ProducesResponseType(500, Type = typeof(ErrorsViewModel))]
    public async Task<IActionResult> GetSystemHealthForGroup([Sanitize] string group, GetHealthSystemsParameters parameters) {
      try
      {
        if (ModelState.IsValid)
        {
          PagingConstraints pagingConstraints = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);

          // Same inputs as the all-systems health query, plus the route's group.
          var systems = await _service.GetSystemHealthForGroupAsync(group, pagingConstraints, parameters.SearchQuery, parameters.TypeFilter);

          var model = _modelFactory.Create(systems, group, parameters);

          return Ok(model);
        }
        else
        {
          return BadRequest("Provided options are not valid.", ModelState);
        }
      }
      catch (NotFoundException ex)
      {
        // A NotFoundException from the service or the factory becomes a 404 with its message.
        return NotFound(ex.Message);
      }
      catch (Exception ex)
      {
        return ServerError($"Failed to get Kpi system health for group '{group}'.", ex);
      }
    }
  }
}
