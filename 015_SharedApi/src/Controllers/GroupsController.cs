/*
 * Serves read-only lookups of system groups under a named parent group, either as a filtered,
 * paged listing or as one group's details. Each request follows the same path. Request parameters
 * become paging and filter constraints (or a search query), the system service runs the lookup,
 * and the system model factory turns the result into a response view model. Invalid input becomes
 * a 400, a missing group a 404, and any other exception a server error whose message names the
 * parent group.
 */
using System;
using System.Threading.Tasks;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Attributes;
using Core.Filter;
using Core.Paging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Shared.Api.Configuration;
using Shared.Api.Controllers.Query;
using Shared.Api.ViewModels.Systems;
using Shared.Services;

namespace Shared.Api.Controllers
{
    /// <summary>
    /// Provides a set of endpoints for reading system groups.
    /// </summary>
    [Authorize("Api Policy")]
    [Consumes("application/json")]
    [Produces("application/hal+json", "application/json")]
    public class GroupsController : BaseApiController
    {
        private readonly ISystemService _systemService;
        /// <summary>
        /// Read from the per-request options snapshot. Only PageSize is used, as the default page
        /// size when the query gives none.
        /// </summary>
        private readonly ApiOptions _options;
        private readonly ISystemModelFactory _systemModelFactory;

        public GroupsController(ISystemService systemService, ISystemModelFactory systemModelFactory, IOptionsSnapshot<ApiOptions> optionsAccessor, ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            _systemService = systemService ??
                throw new ArgumentNullException(nameof(systemService));

            _systemModelFactory = systemModelFactory ??
                throw new ArgumentNullException(nameof(systemModelFactory));

            // The value is read here so that a null accessor and a null Value both fail with the
            // same ArgumentNullException at construction, not on a later request.
            var value = optionsAccessor?.Value;
            _options = value ??
                throw new ArgumentNullException(nameof(optionsAccessor));

            Logger = loggerFactory?.CreateLogger<GroupsController>() ??
                throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <summary>
        /// Gets all groups based on given search criteria.
        /// </summary>
        /// <param name="parentGroupName">Parent group name.</param>
        /// <param name="parameters">Query parameters.</param>
        [Authorize("ViewSystems")]
        [HttpGet]
        [Route("[controller]/{parentGroupName}", Name = "Shared.GetSystemGroups")]
        [ProducesResponseType(typeof(Hal.PagedResourceCollection<SystemGroupOverviewViewModel>), 200)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetSystemGroups([Sanitize] string parentGroupName, SystemGroupParameters parameters)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest("Provided options are not valid.", ModelState);
                }

                // The client's page size wins over the configured one. For example, with PageSize
                // omitted and a configured 25, pages hold 25 groups, starting at the requested
                // page number.
                var pagingConstraints = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);
                // Filter parsing can throw InvalidFilterException, which the first catch turns
                // into a 400 rather than a server error.
                var filteringConstraints = _systemModelFactory.Parse(parameters);
                var page = await _systemService.FindGroupsAsync(parentGroupName, pagingConstraints, filteringConstraints);
                // The original parameters go back to the factory with the page, so it builds the
                // response from the same query values that produced the page.
                var viewModel = _systemModelFactory.Create(page, parameters);
                return Ok(viewModel);
            }
            catch (InvalidFilterException ex)
            {
                return BadRequest("Provided filter options are not valid.", new[] { ex });
            }
            catch (Exception ex)
            {
                // Reached for every exception except an invalid filter. C# requires this general
                // catch to follow the more specific InvalidFilterException one.
                return ServerError($"Failed to get system groups for parent group '{parentGroupName}'.", ex);
            }
        }

        /// <summary>
        /// Gets a group by name.
        /// </summary>
        /// <param name="parentGroupName">Parent group name.</param>
        /// <param name="groupName">Group name.</param>
        /// <param name="searchQuery">File based search query.</param>
        [Authorize("ViewSystems")]
        [HttpGet]
        [Route("[controller]/{parentGroupName}/Group/{groupName}", Name = "Shared.GetSystemGroupByName")]
        [ProducesResponseType(typeof(SystemGroupDetailsViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetSystemGroup([Sanitize] string parentGroupName, [Sanitize] string groupName, string searchQuery)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest("Provided options are not valid.", ModelState);
                }

                // The search query narrows the lookup inside the group and is also passed to the
                // factory below along with the found group.
                var group = await _systemService.FindGroupAsync(parentGroupName, groupName, searchQuery);
                // A null result means there is no such group under that parent, and it becomes a
                // 404 naming both. Exceptions from the service take the server-error path instead.
                if (group is null)
                {
                    return NotFound($"System group '{groupName}' was not found for parent group '{parentGroupName}'.");
                }

                var viewModel = _systemModelFactory.Create(group, searchQuery);
                return Ok(viewModel);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get system group '{groupName}' for parent group '{parentGroupName}'.", ex);
            }
        }

        /// <summary>
        /// Get-only and assigned once in the constructor. It gives the base controller a logger
        /// whose category is this controller type.
        /// </summary>
        protected override ILogger Logger { get; }
    }
}
