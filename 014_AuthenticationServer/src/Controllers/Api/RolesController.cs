/*
 * Manages roles over an HTTP API: listing them, fetching one by GUID id or by name, listing the
 * roles that belong to a user, and creating, updating and deleting roles. Each action follows the
 * same steps: check ModelState, call RoleService (or UserService to resolve a user name), then
 * pass the entity, list, identity errors or ModelState to IModelFactory to build the response
 * body. A lookup that finds nothing returns 404, and invalid input or a failed identity result
 * returns 400. Any exception is caught and passed with a message to ServerError from the base
 * controller. The user-name listing resolves the user and then reuses the user-id listing.
 */
using AuthenticationServer.ViewModels.Api;
using Core.Api.Controllers;
using Core.Attributes;
using Identity.Models;
using Identity.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;

namespace AuthenticationServer.Controllers.Api
{
    using Identity.Models;
    using Identity.Services;

    /// <summary>
    /// Every action needs the "Api Policy" policy, and the two user-role actions add "EditUser", so
    /// both policies must pass for them. Those two also use routes that begin with "/", which
    /// ignore the class route prefix and put them under /api/users.
    /// </summary>
    [Authorize(Policy = "Api Policy")]                  // Only users with access to the API
    [Route("/api/[controller]")]                        // Route will be /api/roles
    [Produces("application/hal+json", "application/json")] // All responses from this controller will be in HAL format
    [Consumes("application/json")]                      // All models sent to methods will have json content type
    public class RolesController : BaseApiController
    {
        /// <summary>
        /// Used as a member of the anonymous route-values object in GetByUserId, where it yields a
        /// value named Roles holding the text "Roles". The route template has no {Roles} parameter,
        /// so ASP.NET Core link generation adds it to the query string of the self link.
        /// </summary>
        private const string Roles = "Roles";
        private readonly RoleService<Role> _roleService;
        private readonly UserService _userService;
        /// <summary>
        /// The logger is created with UsersController as its category, so entries from this
        /// controller are logged under that category name.
        /// </summary>
        private readonly ILogger<UsersController> _logger;
        private readonly IModelFactory _modelFactory;

        /// <summary>
        /// The factory and both services are rejected when null, so the actions use them without
        /// further checks. loggerFactory goes to the base constructor and also creates the local
        /// logger.
        /// </summary>
        public RolesController(IModelFactory modelFactory, ILoggerFactory loggerFactory, RoleService<Role> roleService, UserService userService) : base(loggerFactory)
        {
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            _roleService = roleService ?? throw new ArgumentNullException(nameof(roleService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _logger = loggerFactory.CreateLogger<UsersController>();
        }

        /// <summary>
        /// Fetches all roles.
        /// </summary>
        [HttpGet(Name = "AuthenticationServer.GetRoles")]
        public async Task<IActionResult> Get()
        {
            // Each action wraps its whole body in try, so an exception from a service or the
            // factory becomes a ServerError response instead of propagating out of the action.
            try
            {
                var roles = await _roleService.GetAllRolesAsync();
                // Passing null lets the factory link the list to this action and add a Create
                // link. The user-role listing passes its own self link.
                return Ok(_modelFactory.Create(roles, null));
            }
            catch (Exception ex)
            {
                return ServerError("Error occurred", ex);
            }
        }

        /// <summary>
        /// Fetches role by role id.
        /// </summary>
        /// <param name="id">Role id.</param>
        [HttpGet("{id:guid}", Name = "AuthenticationServer.GetRoleById")]
        public async Task<IActionResult> Get([Sanitize]string id)
        {
            // The {id:guid} segment matches only GUID-shaped values, and constrained routes take
            // precedence, so /api/roles/{some guid} lands here while any other segment, such as
            // /api/roles/admin, goes to GetByRoleName.
            try
            {
                if (ModelState.IsValid)
                {
                    var role = await _roleService.FindByIdAsync(id);

                    // A missing role gives a 404 that echoes the requested id, not an empty 200.
                    if (role == null)
                    {
                        return NotFound($"Role with id '{id}' not found.");
                    }

                    return Ok(_modelFactory.Create(role));
                }

                // Reached only when binding or validation failed; the factory turns the ModelState
                // errors into the 400 body.
                return BadRequest("Provided role is not valid.", _modelFactory.Create(ModelState));
            }
            catch (Exception ex)
            {
                return ServerError("Error occurred", ex);
            }
        }

        /// <summary>
        /// Fetches role by role name.
        /// </summary>
        /// <param name="name">Role name.</param>
        [HttpGet("{name}", Name = "AuthenticationServer.GetRoleByName")]
        public async Task<IActionResult> GetByRoleName([Sanitize]string name)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // This lookup is keyed by name. A GUID-shaped segment is routed to the id
                    // action first, so a role whose name looks like a GUID can't be fetched
                    // through this route.
                    var role = await _roleService.FindByNameAsync(name);

                    if (role == null)
                    {
                        return NotFound($"Role '{name}' not found.");
                    }

                    return Ok(_modelFactory.Create(role));
                }

                return BadRequest("Provided role is not valid.", _modelFactory.Create(ModelState));
            }
            catch (Exception ex)
            {
                return ServerError("Error occurred", ex);
            }
        }

        /// <summary>
        /// Fetches all roles for a user by a user id.
        /// </summary>
        /// <param name="id">User id.</param>
        [HttpGet]
        [Route("/api/users/{id:guid}/[controller]", Name = "AuthenticationServer.GetRolesByUserId")]
        [Authorize(Policy = "EditUser")]
        public async Task<IActionResult> GetByUserId([Sanitize]string id)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // Keeps only roles whose Users collection has an entry whose UserId equals the
                    // route id. An unknown user, or a user with no roles, yields an empty list
                    // rather than a 404.
                    var userRoles = await _roleService.FindAsync(
                        role => role.Users.Any(u => u.UserId == id),
                        null,
                        role => role.Users);

                    // Unlike the plain listing, the factory gets an explicit self link built from
                    // this route's name, so the list points back to /api/users/{id}/Roles instead
                    // of /api/roles.
                    return Ok(_modelFactory.Create(userRoles, Url.Link("AuthenticationServer.GetRolesByUserId", new { Roles, id })));
                }

                return BadRequest("Provided role is not valid.", _modelFactory.Create(ModelState));
            }
            catch (Exception ex)
            {
                return ServerError("Error occurred", ex);
            }
        }

        /// <summary>
        /// Fetches all roles for a user by a user name.
        /// </summary>
        /// <param name="name">User name.</param>
        [HttpGet]
        [Route("/api/users/{name}/[controller]", Name = "AuthenticationServer.GetRoleByUserName")]
        [Authorize(Policy = "EditUser")]
        public async Task<IActionResult> GetByUserName([Sanitize]string name)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // The name is resolved to a user first, so an unknown name gives a 404,
                    // whereas the id route returns an empty list.
                    var user = await _userService.FindByNameAsync(name);

                    if (user == null)
                    {
                        return NotFound($"User '{name}' not found.");
                    }

                    // Calls the id action directly as a method and returns its result, including
                    // that action's own ModelState check and error handling. Routing and its
                    // attributes are not applied again, but this action already carries the same
                    // EditUser policy.
                    return await GetByUserId(user.Id);
                }

                return BadRequest("Provided role is not valid.", _modelFactory.Create(ModelState));
            }
            catch (Exception ex)
            {
                return ServerError("Error occurred", ex);
            }
        }

        /// <summary>
        /// Creates a new role.
        /// </summary>
        /// <param name="model">A new role.</param>
        [HttpPost]
        public async Task<IActionResult> Post([FromBody]UserRoleViewModel model)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // The factory maps the view model to a Role before the service persists it.
                    // Any failure reported in the IdentityResult comes back as a 400 with its
                    // errors, not as an exception.
                    var role = _modelFactory.Parse(model);
                    var result = await _roleService.CreateAsync(role);

                    if (result.Succeeded)
                    {
                        // Responds 201 with the created role as the body and a Location header
                        // that points at the by-name route. For example, a role named Admin gives
                        // /api/roles/Admin.
                        return CreatedAtRoute("AuthenticationServer.GetRoleByName", new { name = role.Name }, _modelFactory.Create(role));
                    }

                    return BadRequest("Role could not be created.", _modelFactory.Create(result.Errors));
                }
                return BadRequest("Provided role is not valid.", _modelFactory.Create(ModelState));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to create role.", ex);
            }
        }

        /// <summary>
        /// Updates an existing role by a role id.
        /// </summary>
        /// <param name="roleId">Role id.</param>
        /// <param name="model">An updated role.</param>
        [HttpPut("{roleId:guid}")]
        public async Task<IActionResult> Put([Sanitize]string roleId, [FromBody]UserRoleViewModel model)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // The role must exist before the update; an unknown id stops here with a 404,
                    // and the service is never asked to update.
                    var role = await _roleService.FindByIdAsync(roleId); ;
                    if (role == null)
                    {
                        return NotFound($"Role '{roleId}' not found.");
                    }

                    // Parse receives the stored role, so the body's values are applied to the
                    // loaded entity instead of building a new one.
                    var updatedRole = _modelFactory.Parse(model, role);

                    // The route id overwrites whatever Id the parsed role holds, so the update is
                    // applied under the id from the URL.
                    updatedRole.Id = roleId;
                    var result = await _roleService.UpdateAsync(updatedRole);
                    if (result.Succeeded)
                    {
                        return Ok(_modelFactory.Create(updatedRole));
                    }
                    return BadRequest("Role could not be updated.", _modelFactory.Create(result.Errors));
                }
                return BadRequest("Provided role is not valid.", _modelFactory.Create(ModelState));
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to update role '{roleId}'.", ex);
            }
        }

        /// <summary>
        /// Updates an existing role by a role name.
        /// </summary>
        /// <param name="name">Role name.</param>
        /// <param name="model">An updated role.</param>
        [HttpPut("{name}")]
        public async Task<IActionResult> PutByName([Sanitize]string name, [FromBody]UserRoleViewModel model)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    var role = await _roleService.FindByNameAsync(name);
                    if (role == null)
                    {
                        return NotFound($"Role '{name}' not found.");
                    }

                    var updatedRole = _modelFactory.Parse(model, role);

                    // No Id is assigned here; the role keeps the Id that Parse leaves on the
                    // entity loaded by name.
                    var result = await _roleService.UpdateAsync(updatedRole);
                    if (result.Succeeded)
                    {
                        return Ok(_modelFactory.Create(updatedRole));
                    }
                    return BadRequest("Role could not be updated.", _modelFactory.Create(result.Errors));
                }
                return BadRequest("Provided role is not valid.", _modelFactory.Create(ModelState));
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to update role '{name}'.", ex);
            }
        }

        /// <summary>
        /// Delete existing role by a role id.
        /// </summary>
        /// <param name="id">Role id.</param>
        [HttpDelete("{id:guid}")]
        public async Task<IActionResult> DeleteByRoleId([Sanitize]string id)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    var role = await _roleService.FindByIdAsync(id);
                    if (role == null)
                    {
                        return NotFound($"Role '{id}' not found.");
                    }

                    // Deletion acts on the loaded entity. Success returns an empty 200, and a
                    // failed IdentityResult returns a 400 that names the id and lists its errors.
                    var result = await _roleService.DeleteAsync(role);
                    if (result.Succeeded)
                    {
                        return Ok();
                    }
                    return BadRequest($"Role '{id}' could not be deleted.", _modelFactory.Create(result.Errors));
                }
                return BadRequest("Provided role is not valid.", _modelFactory.Create(ModelState));
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to delete role '{id}'.", ex);
            }
        }

        /// <summary>
        /// Delete existing role by a role name.
        /// </summary>
        /// <param name="name">Role name.</param>
        [HttpDelete("{name}")]
        public async Task<IActionResult> DeleteByRoleName([Sanitize]string name)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    var role = await _roleService.FindByNameAsync(name);
                    if (role == null)
                    {
                        return NotFound($"Role '{name}' not found.");
                    }

                    // Same outcome as deleting by id, but the role is found by name, and the name
                    // appears in the failure message.
                    var result = await _roleService.DeleteAsync(role);
                    if (result.Succeeded)
                    {
                        return Ok();
                    }
                    return BadRequest($"Role '{name}' could not be deleted.", _modelFactory.Create(result.Errors));
                }
                return BadRequest("Provided role is not valid.", _modelFactory.Create(ModelState));
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to delete role '{name}'.", ex);
            }
        }

        /// <summary>
        /// Gives the base controller the logger created in the constructor, which it can use for
        /// its own logging.
        /// </summary>
        protected override ILogger Logger => _logger;
    }
}
