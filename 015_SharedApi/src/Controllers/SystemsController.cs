/*
 * Serves read-only HTTP endpoints for systems: a paged, filterable list, a lookup by id, and a
 * system's virtual machines, hosts and properties. Each action follows the same flow. It rejects
 * invalid model state (all but the by-id lookup), has the model factory turn query parameters into
 * constraints, calls the system service, and has the factory build the response view model.
 * Exceptions are mapped to 400, 404 or 500 results. When groups are given, the list action gathers
 * systems from each group and pages them in memory instead of in the service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Filter;
using Core.Paging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Shared.Api.Configuration;
using Shared.Api.Controllers.Query;
using Shared.Api.ViewModels.Systems;
using Shared.Models;
using Shared.Services;

namespace Shared.Api.Controllers
{
    /// <summary>
    /// Provides a set of endpoints for the <see cref="System"/> model.
    /// </summary>
    [Authorize("Api Policy")]
    [Consumes("application/json")]
    [Produces("application/hal+json", "application/json")]
    public class SystemsController : BaseApiController
    {
        /// <summary>
        /// Read once from the options snapshot in the constructor; its PageSize is the default when
        /// a request gives none.
        /// </summary>
        private readonly ApiOptions _options;
        private readonly ISystemService _service;
        private readonly ISystemModelFactory _modelFactory;

        /// <summary>
        /// Service, options accessor and model factory are checked for null; the logger factory
        /// goes to the base class and is also used to build this controller's own Logger.
        /// </summary>
        public SystemsController(ISystemService service, IOptionsSnapshot<ApiOptions> optionsAccessor, ISystemModelFactory modelFactory, ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            // Checked first because optionsAccessor.Value is read below.
            if (optionsAccessor is null) throw new ArgumentNullException(nameof(optionsAccessor));
            _service = service ??
                throw new ArgumentNullException(nameof(service));

            _modelFactory = modelFactory ??
                throw new ArgumentNullException(nameof(modelFactory));

            _options = optionsAccessor.Value;
            // Logger is a get-only override, so this constructor is the only place it can be set.
            Logger = loggerFactory.CreateLogger<SystemsController>();
        }

        /// <summary>
        /// Gets systems based on given geo and filter criteria.
        /// </summary>
        /// <param name="parameters">Parameters.</param>
        [Authorize("ViewSystems")]
        [HttpGet("[controller]", Name = "Shared.GetSystems")]
        [ProducesResponseType(typeof(Hal.PagedResourceCollection<SystemViewModel>), 200)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get(SystemParameters parameters)
        {
            try
            {
                // Invalid binding or validation ends the request with 400 before any service call.
                if (!ModelState.IsValid)
                {
                    return BadRequest("Provided options are not valid.", ModelState);
                }

                // A missing PageSize falls back to the configured default; Page is passed through
                // as given.
                var pagingConstraints = new PagingConstraints(parameters.Page, parameters.PageSize ?? _options.PageSize);
                // Without groups (null or empty string), filtering and paging are left to the
                // service, and the Active flag is applied there.
                if (parameters.Groups is null || parameters.Groups.Length <= 0)
                {
                    // Parse can throw InvalidFilterException, which the catch below turns into a
                    // 400.
                    var filteringConstraints = _modelFactory.Parse(parameters);
                    var page = await _service.FindAsync(pagingConstraints, filteringConstraints, parameters.Active);
                    return Ok(_modelFactory.Create(page, parameters));
                }

                // We need to fetch the systems that belong to _all_ the groups provided, but remove any duplicates
                ISet<string> uniqueSystems = new HashSet<string>();
                List<Shared.Models.System> systemList = new List<Models.System>();
                // Every requested group is looked up under this one fixed parent group.
                const string parentGroupName = "Performance Monitor";
                // Names are split on commas with no trimming, so "a, b" looks up " b", and an
                // empty entry such as in "a,,b" is looked up as an empty name.
                foreach (var groupName in parameters.Groups.Split(','))
                {
                    // Only SearchQuery narrows the group lookup on this path; the factory's filter
                    // parsing and the Active flag are not used.
                    var group = await _service.FindGroupAsync(parentGroupName, groupName, parameters.SearchQuery);
                    if (group is null)
                    {
                        // The first unknown group ends the request with 404, and systems already
                        // gathered are discarded.
                        return NotFound($"System group '{groupName}' was not found for parent group '{parentGroupName}'.");
                    }

                    foreach (var system in group.Systems)
                    {
                        // Deduplication is by Id, so a system in several groups is kept once, at
                        // the position where it first appeared.
                        if (!uniqueSystems.Contains(system.Id))
                        {
                            uniqueSystems.Add(system.Id);
                            systemList.Add(system);
                        }
                    }
                }

                // Now we need to calculate the paging options by hand
                int totalPages = systemList.Count / pagingConstraints.PageSize;
                // Rounds the page count up. For example, 23 systems with page size 10 give 23 / 10
                // = 2, and the remainder of 3 adds a third page.
                if ((systemList.Count % pagingConstraints.PageSize) > 0)
                {
                    totalPages++;
                }
                IList<Models.System> pageSystems = new List<Models.System>();
                // A page number below 1 or past the last page gives an empty page, while the total
                // count below still reflects all systems. With no systems, totalPages is 0, so the
                // page is always empty.
                if (pagingConstraints.PageNumber > 0 && pagingConstraints.PageNumber <= totalPages)
                {
                    // Sorting by name gives a stable page order across requests. It runs only when
                    // a page will actually be cut.
                    systemList.Sort(CompareSystems);

                    // For page 3 with size 10, start is 20 and end is 30. With 23 systems the end
                    // is clamped to 23, so items 20 to 22 are returned.
                    int startIdx = pagingConstraints.PageSize * (pagingConstraints.PageNumber - 1);
                    int endIdx = startIdx + pagingConstraints.PageSize;
                    if (endIdx > systemList.Count)
                    {
                        endIdx = systemList.Count;
                    }

                        for (int systemCounter = startIdx; systemCounter < endIdx; systemCounter++)
                    {
                        pageSystems.Add(systemList[systemCounter]);
                    }
                }
                // The full unique count is passed so the paged result can report totals for all
                // matching systems, not just this page.
                var pageOfSystems = new PagedList<Models.System>(pageSystems, systemList.Count, pagingConstraints);
                return Ok(_modelFactory.Create(pageOfSystems, parameters));
            }
            catch (InvalidFilterException ex)
            {
                // Only filter-parsing failures become 400. Any other exception falls through to
                // the 500 handler.
                return BadRequest("Provided filter options are not valid.", new[] { ex });
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get systems.", ex);
            }
        }

        /// <summary>
        /// Orders systems by Name using string.CompareTo, which compares with the current culture.
        /// </summary>
        private int CompareSystems(Models.System a, Models.System b)
        {
            return a.Name.CompareTo(b.Name);
        }

        /// <summary>
        /// Gets system by id.
        /// </summary>
        /// <param name="id">Id.</param>
        [Authorize("ViewSystems")]
        [HttpGet("[controller]/{id:guid}", Name = "Shared.GetSystemById")]
        [ProducesResponseType(typeof(SystemViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get(string id)
        {
            try
            {
                // The route only matches a GUID-shaped id, but it is passed on to the service as a
                // string.
                var system = await _service.FindByIdAsync(id);
                if (system is null)
                {
                    // A null result from the service is the only not-found case here. Other
                    // failures become 500.
                    return NotFound($"System '{id}' not found.");
                }

                return Ok(_modelFactory.Create(system));
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get system '{id}'.", ex);
            }
        }

        /// <summary>
        /// Gets virtual machines for a system by system id.
        /// </summary>
        /// <param name="id">Id.</param>
        /// <param name="parameters">Virtual machine parameters.</param>
        [Authorize("ViewSystems")]
        [HttpGet]
        [Route("[controller]/{id:guid}/vms", Name = "Shared.GetSystemVms")]
        [ProducesResponseType(typeof(Hal.ResourceCollection<SystemViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetSystemVms(string id, GetVirtualMachineParameters parameters)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest("Provided options are not valid.", ModelState);
                }

                // For this endpoint, the factory turns the parameters into an interval that bounds
                // the virtual machine query.
                var interval = _modelFactory.Parse(parameters);
                var virtualMachines = await _service.GetVirtualMachinesForSystemAsync(id, interval);
                return Ok(_modelFactory.Create(virtualMachines, id, parameters));
            }
            catch (Core.Exceptions.NotFoundException ex)
            {
                // The service signals an unknown system with NotFoundException. That catch must
                // stay ahead of the general Exception catch, or every failure would become a 500.
                return NotFound(ex.Message);
            }
            catch (NotSupportedException ex)
            {
                // NotSupportedException from parsing or the service is treated as a client error
                // and returned as 400.
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get virtual machines for host system '" + id + "'.", ex);
            }
        }

        /// <summary>
        /// Gets physical system hosts for a system by system id.
        /// </summary>
        /// <param name="id">Id.</param>
        /// <param name="parameters">Host parameters.</param>
        [Authorize("ViewSystems")]
        [HttpGet]
        [Route("[controller]/{id:guid}/hosts", Name = "Shared.GetSystemHost")]
        [ProducesResponseType(typeof(SystemViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetSystemHosts(string id, GetVirtualMachineParameters parameters)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest("Provided options are not valid.", ModelState);
                }

                // Hosts use the same parameter type and parsing as the virtual machine endpoint.
                var interval = _modelFactory.Parse(parameters);
                var virtualMachines = await _service.GetHostsForSystemAsync(id, interval);
                return Ok(_modelFactory.Create(virtualMachines, id, parameters));
            }
            catch (Core.Exceptions.NotFoundException ex)
            {
                // Unknown systems surface as 404, as in the virtual machine endpoint.
                return NotFound(ex.Message);
            }
            catch (NotSupportedException ex)
            {
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get hosts for system '" + id + "'.", ex);
            }
        }

        /// <summary>
        /// Gets properties for a system by system id.
        /// </summary>
        /// <param name="id">System id.</param>
        /// <param name="parameters">Query parameteres.</param>
        [Authorize("ViewSystems")]
        [HttpGet]
        [Route("[controller]/{id:guid}/Properties", Name = "Shared.GetSystemProperties")]
        [ProducesResponseType(typeof(SystemPropertiesViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetProperties(string id, GetPropertiesParameters parameters)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest("Provided options are not valid.", ModelState);
                }
                // For properties, the factory turns the parameters into constraints that are
                // passed to the service with the id.
                var constraints = _modelFactory.Parse(parameters);
                var properties = await _service.GetPropertiesForSystemAsync(id, constraints);
                // Not found can arrive here two ways: a null result or a NotFoundException. Both
                // return 404.
                if (properties is null)
                {
                    return NotFound($"Properties for system '{id}' were not found.");
                }
                return Ok(_modelFactory.Create(properties, id));
            }
            catch (Core.Exceptions.NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get properties for system '" + id + "'.", ex);
            }
        }

        /// <summary>
        /// Assigned in the constructor with this controller as the log category, and used in place
        /// of the base class's logger.
        /// </summary>
        protected override ILogger Logger { get; }
    }
}
