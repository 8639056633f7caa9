/*
 * Serves two read-only HTTP GET endpoints that return paged KPI data for groups, one for
 * efficiency and one for health. Each action checks model binding, builds paging limits from the
 * request or from configured defaults, and asks the injected service for the data. It then passes
 * the result and the request parameters to the model factory and returns the built model. Invalid
 * input becomes a bad-request response, and any exception becomes a server error.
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
  /// <summary>
  /// The class-level HrApiPolicy applies to every action together with each action's own ViewHre
  /// policy, so a caller must satisfy both.
  /// </summary>
  [Authorize(Policy = Policies.HrApiPolicy)]
  [Route(ApiPaths.Base)]
  [Produces(MediaTypes.Hal, MediaTypes.Json)]
  [Consumes(MediaTypes.Json)]
  public class GroupsController : BaseApiController {
    private readonly IHreService _service;
    private readonly IModelFactory _modelFactory;
    private readonly ApiOptions _options;

    protected override ILogger Logger { get; }

    public GroupsController(IHreService service, IModelFactory modelFactory, IOptionsSnapshot<ApiOptions> options, ILoggerFactory loggerFactory) : base(loggerFactory) {
      _service = service ?? throw new ArgumentNullException(nameof(service));
      _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
      // A null snapshot and a null Value both fail construction here, so _options is non-null in
      // every action.
      _options = options?.Value ?? throw new ArgumentNullException(nameof(options));
      Logger = loggerFactory.CreateLogger<GroupsController>();
    }

    /// <summary>
    /// Get KPI group efficiency.
    /// </summary>
    [Authorize(Policy = Policies.ViewHre)]
    [HttpGet]
    [Route(ApiPaths.Groups, Name = RouteNames.GetKpiEfficiencyGroups)]
    [Route(ApiPaths.EfficiencyGroups, Name = RouteNames.GetKpiEfficiencyGroups2)]
    [ProducesResponseType(200, Type=typeof(ResourceCollection<ViewModels.GroupEfficiencyViewModel>))]
    [ProducesResponseType(500, Type = typeof(ErrorsViewModel))]
    public async Task<IActionResult> GetEfficiencyGroups(GetEfficiencyGroupsParameters parameters) {
      try {
        if (ModelState.IsValid) {
          // An explicit PageSize wins over the default: with PageSize null and an options PageSize
          // of 25, this yields PagingConstraints(Page, 25).
          var pagingConstraints = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);

          var groups = await _service.GetGroupEfficiencyAsync(pagingConstraints, parameters.SearchQuery, parameters.TypeFilter);
          var model = _modelFactory.Create(groups, parameters);

          return Ok(model);
        }
        else {
          // Binding errors return here before the service is called, with ModelState passed along
          // as the error detail.
          return BadRequest("Provided options are not valid.", ModelState);
        }
      }
      catch (Exception ex) {
        // Any exception from the service or the factory is caught here and handed to ServerError
        // with its message.
        return ServerError($"Failed to get kpi group efficiency.", ex);
      }
    }

    /// <summary>
    /// Get KPI group health.
    /// </summary>
    [Authorize(Policy = Policies.ViewHre)]
    [HttpGet]
    [Route(ApiPaths.Groups, Name = RouteNames.GetKpiHealthGroups)]
    [Route(ApiPaths.HealthGroups, Name = RouteNames.GetKpiHealthGroups2)]
    [ProducesResponseType(200, Type=typeof(ResourceCollection<ViewModels.GroupHealthViewModel>))]
    [ProducesResponseType(500, Type = typeof(ErrorsViewModel))]
    public async Task<IActionResult> GetHealthGroups(GetHealthGroupsParameters parameters) {
      try
      {
        if (ModelState.IsValid)
        {
          // This follows the same paging and validation flow as the efficiency action, with only
          // the service method and the result type differing.
          var pagingConstraints = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);

          var groups = await _service.GetGroupHealthAsync(pagingConstraints, parameters.SearchQuery, parameters.TypeFilter);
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
        return ServerError("Failed to get kpi group health.", ex);
      }
    }
  }
}
