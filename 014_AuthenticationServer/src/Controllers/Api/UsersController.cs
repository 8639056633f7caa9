/*
 * Serves HTTP endpoints that list, read, create, update and delete user accounts, read and edit
 * the caller's own profile, and change a user's password. Each action looks up the target through
 * the user service. The model factory maps request bodies to User objects and maps results and
 * errors back to response models. Mutating actions first resolve the caller's name, then run
 * validation, lookup and the service call inside a try block; each failure handled there raises an
 * audit event through the event service before a 400, 403, 404 or 500 is returned. Both
 * update-by-target actions delegate to UpdateUserAsync, which reconciles roles and uses
 * DetermineUserChanges and GenerateUpdateMessage to build the success event.
 */
using AuthenticationServer.Events;
using AuthenticationServer.Extensions;
using AuthenticationServer.ViewModels;
using AuthenticationServer.ViewModels.Api;
using Core.Api.Controllers;
using Core.Api.Extensions;
using Core.Attributes;
using Duende.IdentityServer.Services;
using Identity.Models;
using Identity.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mime;
using System.Threading.Tasks;

namespace AuthenticationServer.Controllers.Api
{
    /// <summary>
    /// The class-level "Api Policy" applies to every action, and most actions add a narrower
    /// policy, so a caller must satisfy both. The profile and password actions carry only the class
    /// policy. The password actions add a per-user check in code.
    /// </summary>
    [Authorize(Policy = "Api Policy")]
    [Route("/api/[controller]")]
    [Produces("application/hal+json", MediaTypeNames.Application.Json)]
    [Consumes(MediaTypeNames.Application.Json)]
    public class UsersController : BaseApiController
    {
        /// <summary>
        /// Handles lookup, creation, update, deletion, roles and passwords; every action goes
        /// through it, including the lookup of the calling user.
        /// </summary>
        private readonly UserService _userService;
        private readonly ILogger<UsersController> _logger;
        /// <summary>
        /// Receives the success or failure audit events that mutating actions raise for their
        /// outcome.
        /// </summary>
        private readonly IEventService _eventService;
        /// <summary>
        /// Converts between view models and User objects, and turns ModelState or identity error
        /// collections into the error payloads passed to BadRequest.
        /// </summary>
        private readonly ViewModels.Api.IModelFactory _modelFactory;

        /// <summary>
        /// Used only by the two password actions, for the resource-based "ChangePassword" check
        /// against the loaded target user.
        /// </summary>
        private readonly IAuthorizationService _authService;

        /// <summary>
        /// Every dependency is required, and a null argument throws ArgumentNullException. The
        /// logger factory reaches the base constructor before it is checked here.
        /// </summary>
        public UsersController(ViewModels.Api.IModelFactory modelFactory, ILoggerFactory loggerFactory, IAuthorizationService authService, UserService userService, IEventService eventService) : base(loggerFactory)
        {
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            _authService = authService ?? throw new ArgumentNullException(nameof(authService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            // The null-conditional call yields null for a null factory, so the ?? throw reports it
            // by name instead of a NullReferenceException.
            _logger = loggerFactory?.CreateLogger<UsersController>() ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <summary>
        /// Returns all users and requires the EditUser policy on top of the class policy.
        /// </summary>
        [HttpGet(Name = "AuthenticationServer.GetUsers")]
        [Authorize(Policy = "EditUser")]
        public async Task<IActionResult> Get()
        {
            try
            {
                // The as cast yields null instead of throwing when the service's result does not
                // implement IList<User>; that value is handed to the factory unchanged.
                var users = await _userService.GetAllUsersAsync() as IList<User>;
                // The whole list is mapped in one call, with no paging or filtering here.
                return Ok(_modelFactory.Create(users));
            }
            catch (Exception ex)
            {
                // Any exception, including one from the factory, becomes a server error response
                // built by the base controller; read actions raise no audit events.
                return ServerError("Error occurred", ex);
            }
        }

        /// <summary>
        /// The guid constraint admits only GUID-shaped segments, and GetByUserName's route has
        /// Order = 1, so it is tried after this one and receives the remaining segments.
        /// </summary>
        [HttpGet("{id:guid}", Name = "AuthenticationServer.GetUserById")]
        [Authorize(Policy = "EditUser")]
        public async Task<IActionResult> Get([Sanitize] string id)
        {
            try
            {
                // When binding or validation of the id fails, ModelState is invalid and the action
                // falls through to the 400 with the validation details.
                if (ModelState.IsValid)
                {
                    var user = await _userService.FindByIdAsync(id);

                    if (user == null)
                    {
                        // The 404 echoes the requested id back to the caller.
                        return NotFound($"User '{id}' not found.");
                    }

                    // Roles are read only after the null check, because they belong to an existing
                    // user; the response combines the user and the role list.
                    var roles = await _userService.GetRolesAsync(user) as IList<string>;

                    return Ok(_modelFactory.Create(user, roles));
                }

                // This BadRequest overload takes a message plus an error model built from
                // ModelState.
                return BadRequest("Provided user is not valid.", _modelFactory.Create(ModelState));
            }
            catch (Exception ex)
            {
                return ServerError("Error occurred", ex);
            }
        }

        /// <summary>
        /// The absolute route /api/Profile replaces the controller prefix. The user comes solely
        /// from the caller's id claim, so no id is read from the request and no EditUser policy
        /// applies.
        /// </summary>
        [HttpGet]
        [Route("/api/Profile", Name = "AuthenticationServer.GetProfile")]
        public async Task<IActionResult> GetProfile()
        {
            try
            {
                // If the account behind the token no longer exists, the lookup returns null and
                // the action answers 404 instead of throwing.
                var user = await _userService.FindByIdAsync(User.GetUserId());

                if (user == null)
                {
                    return NotFound("User profile was not found.");
                }

                return Ok(_modelFactory.CreateProfile(user));
            }
            catch (Exception ex)
            {
                return ServerError("Error occurred", ex);
            }
        }

        /// <summary>
        /// Order = 1 makes this the fallback for single segments not taken by the GUID route, so a
        /// user name that is itself GUID-shaped is served by Get(id) instead.
        /// </summary>
        [HttpGet("{username}", Name = "AuthenticationServer.GetUserByUserName", Order = 1)]
        [Authorize(Policy = "EditUser")]
        public async Task<IActionResult> GetByUserName([Sanitize] string username)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // Looks the user up by name; missing users give 404 with the requested name.
                    var user = await _userService.FindByNameAsync(username);

                    if (user == null)
                    {
                        return NotFound($"User '{username}' not found.");
                    }

                    var roles = await _userService.GetRolesAsync(user) as IList<string>;
                    return Ok(_modelFactory.Create(user, roles));
                }
                return BadRequest("Provided user is not valid.", _modelFactory.Create(ModelState));
            }
            catch (Exception ex)
            {
                return ServerError("Error occurred", ex);
            }
        }

        /// <summary>
        /// Creates a user with the supplied password, then assigns the requested roles; requires
        /// the CreateUser policy.
        /// </summary>
        [HttpPost()]
        [Authorize(Policy = "CreateUser")]
        public async Task<IActionResult> Post([FromBody] CreateUserViewModel model)
        {
            // The caller's name is resolved before the try block so every event below can name the
            // actor. When no stored record matches the id claim, the name claim is used. An
            // exception here is outside the try and raises no event.
            var sessionUser = await _userService.FindByIdAsync(User.GetUserId());
            var sessionUsername = sessionUser?.UserName ?? User.GetUserName();

            try
            {
                if (ModelState.IsValid)
                {
                    // The password is passed separately from the parsed user; after creation the
                    // same object's Id and UserName feed the events and the response.
                    var user = _modelFactory.Parse(model);
                    var result = await _userService.CreateAsync(user, model.Password);

                    if (result.Succeeded)
                    {
                        // Roles are assigned only after creation succeeds, in a second call. If
                        // that call fails, the user stays created without those roles, and both
                        // the event and the 400 say so.
                        var addToRolesResult = await _userService.AddToRolesAsync(user, model.Roles);

                        if (!addToRolesResult.Succeeded)
                        {
                            // Each error description has its single quotes removed, and the
                            // results are joined with "; ", so the errors A 'x' and B become "A x;
                            // B".
                            var roleErrorMessage = string.Join("; ", addToRolesResult.Errors.Select(e => e.Description.Replace("'", "")));
                            // model.Roles may be null, and the event then receives an empty array
                            // instead.
                            await _eventService.RaiseAsync(new CreateUserFailureEvent(sessionUsername, user.UserName, $"User created but role assignment failed: {roleErrorMessage}", true, User.FindFirst("client_id")?.Value, "System", user.Id, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress(), model.Roles?.ToArray() ?? Array.Empty<string>()));

                            // The message can quote the new user's id because creation has already
                            // succeeded.
                            return BadRequest($"User '{user.Id}' was created, but could not be added to roles.", _modelFactory.Create(addToRolesResult.Errors));
                        }

                        // Success event
                        await _eventService.RaiseAsync(new CreateUserSuccessEvent(sessionUsername, user.UserName, "System", true, User.FindFirst("client_id")?.Value, user.Id, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress(), model.Roles?.ToArray() ?? Array.Empty<string>()));

                        // Returns 201 with a Location built from the user-name route and the
                        // stored user name, not from the id route.
                        return CreatedAtRoute("AuthenticationServer.GetUserByUserName", new { username = user.UserName }, _modelFactory.Create(user));
                    }

                    // Reached only when creation itself fails, so no id exists; the event carries
                    // the requested user name and null ids.
                    var errorMessage = string.Join("; ", result.Errors.Select(e => e.Description.Replace("'", "")));
                    await _eventService.RaiseAsync(new CreateUserFailureEvent(sessionUsername, model.UserName, errorMessage, true, User.FindFirst("client_id")?.Value, "System", null, null, model.UserName, HttpContext.GetClientIpAddress(), model?.Roles?.ToArray() ?? Array.Empty<string>()));

                    return BadRequest("User could not be created.", _modelFactory.Create(result.Errors));
                }

                // Gathers every validation message across all ModelState entries; entries with
                // messages X and Y yield "X; Y".
                var modelErrorMessage = string.Join("; ", ModelState.Values.SelectMany(v => v.Errors.Select(e => e.ErrorMessage)));
                // model can be null when the body is missing or cannot be bound, so "Unknown" is
                // recorded as the user name.
                await _eventService.RaiseAsync(new CreateUserFailureEvent(sessionUsername, model?.UserName ?? "Unknown", $"Model validation failed: {modelErrorMessage}", true, User.FindFirst("client_id")?.Value, "System", null, null, model?.UserName ?? "Unknown", HttpContext.GetClientIpAddress(), model?.Roles?.ToArray() ?? Array.Empty<string>()));

                return BadRequest("Provided user is not valid.", _modelFactory.Create(ModelState));
            }
            catch (Exception ex)
            {
                // Raised from the catch so that exceptions from parsing, creation, role assignment
                // or event raising inside the try still leave a failure event before the 500.
                await _eventService.RaiseAsync(new CreateUserFailureEvent(sessionUsername, model?.UserName ?? "Unknown", $"Exception during user creation: {ex.Message}", true, User.FindFirst("client_id")?.Value, "System", null, null, model?.UserName ?? "Unknown", HttpContext.GetClientIpAddress(), model?.Roles?.ToArray() ?? Array.Empty<string>()));

                return ServerError("Failed to create user.", ex);
            }
        }

        /// <summary>
        /// Updates the user whose GUID id is in the path, using the body's details and roles,
        /// through UpdateUserAsync; requires EditUser.
        /// </summary>
        [HttpPut("{userId:guid}", Name = "AuthenticationServer.PutUserById")]
        [Authorize(Policy = "EditUser")]
        public async Task<IActionResult> Put([Sanitize] string userId, [FromBody] UserDetailsViewModel model)
        {
            var sessionUser = await _userService.FindByIdAsync(User.GetUserId());
            var sessionUsername = sessionUser?.UserName ?? User.GetUserName();

            try
            {
                if (ModelState.IsValid)
                {
                    // The path id decides which stored user UpdateUserAsync edits.
                    var existingUser = await _userService.FindByIdAsync(userId);

                    if (existingUser == null)
                    {
                        // The not-found event carries no user id, since none was resolved.
                        await _eventService.RaiseAsync(new UpdateUserFailureEvent(sessionUsername, userId, $"User {userId} not found", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                        return NotFound($"User '{userId}' not found.");
                    }

                    // UpdateUserAsync builds every response from here on and raises its own
                    // events; exceptions it throws come back to the catch blocks below.
                    return await UpdateUserAsync(existingUser, model);
                }

                var modelErrorMessage = string.Join("; ", ModelState.Values.SelectMany(v => v.Errors.Select(e => e.ErrorMessage)));
                // The event's target is the body's user name when present, else the path id.
                await _eventService.RaiseAsync(new UpdateUserFailureEvent(sessionUsername, model?.UserName ?? userId, $"Model validation failed: {modelErrorMessage}", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                return BadRequest("Provided user is not valid.", _modelFactory.Create(ModelState));
            }
            catch (InvalidOperationException ioe)
            {
                // An InvalidOperationException is answered as 400 with its message, and the event
                // copy has single quotes stripped.
                await _eventService.RaiseAsync(new UpdateUserFailureEvent(sessionUsername, model?.UserName ?? userId, ioe.Message.Replace("'", ""), false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                return BadRequest(ioe.Message);
            }
            catch (Exception ex)
            {
                // Any other exception is a 500, again preceded by a failure event.
                await _eventService.RaiseAsync(new UpdateUserFailureEvent(sessionUsername, model?.UserName ?? userId, $"Failed to update user: {ex.Message.Replace("'", "")}", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                return ServerError($"Failed to update user '{userId}'.", ex);
            }
        }

        /// <summary>
        /// Same flow as Put, but the target is found by user name, and every event names the path
        /// user name instead of the body's.
        /// </summary>
        [HttpPut("{username}", Name = "AuthenticationServer.PutUserByUserName")]
        [Authorize(Policy = "EditUser")]
        public async Task<IActionResult> PutByUserName([Sanitize] string username, [FromBody] UserDetailsViewModel model)
        {
            var sessionUser = await _userService.FindByIdAsync(User.GetUserId());
            var sessionUsername = sessionUser?.UserName ?? User.GetUserName();

            try
            {
                if (ModelState.IsValid)
                {
                    var existingUser = await _userService.FindByNameAsync(username);

                    if (existingUser == null)
                    {
                        await _eventService.RaiseAsync(new UpdateUserFailureEvent(sessionUsername, username, $"User {username} not found", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                        return NotFound($"User '{username}' not found.");
                    }

                    // Shares the role reconciliation and change tracking with Put.
                    return await UpdateUserAsync(existingUser, model);
                }

                var modelErrorMessage = string.Join("; ", ModelState.Values.SelectMany(v => v.Errors.Select(e => e.ErrorMessage)));
                await _eventService.RaiseAsync(new UpdateUserFailureEvent(sessionUsername, username, $"Model validation failed: {modelErrorMessage}", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                return BadRequest("Provided user is not valid.", _modelFactory.Create(ModelState));
            }
            catch (InvalidOperationException ioe)
            {
                await _eventService.RaiseAsync(new UpdateUserFailureEvent(sessionUsername, username, ioe.Message.Replace("'", ""), false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                return BadRequest(ioe.Message);
            }
            catch (Exception ex)
            {
                await _eventService.RaiseAsync(new UpdateUserFailureEvent(sessionUsername, username, $"Failed to update user: {ex.Message.Replace("'", "")}", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));
                return ServerError($"Failed to update user '{username}'.", ex);
            }
        }

        /// <summary>
        /// Updates the caller's own profile. The user comes from the token's id claim, no path
        /// value is involved, and roles are not touched.
        /// </summary>
        [HttpPut]
        [Route("/api/Profile", Name = "AuthenticationServer.PutProfile")]
        public async Task<IActionResult> PutProfile([FromBody] EditUserProfileViewModel model)
        {
            var sessionUser = await _userService.FindByIdAsync(User.GetUserId());
            var sessionUsername = sessionUser?.UserName ?? User.GetUserName();

            try
            {
                if (ModelState.IsValid)
                {
                    // Looked up again inside the try, so a missing record becomes a 404 with a
                    // failure event rather than an exception.
                    var existingUser = await _userService.FindByIdAsync(User.GetUserId());

                    if (existingUser == null)
                    {
                        await _eventService.RaiseAsync(new UpdateUserFailureEvent(sessionUsername, sessionUsername, "User profile was not found", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                        return NotFound("User profile was not found.");
                    }

                    // Track original values
                    var originalUserName = existingUser.UserName;
                    // The original values are copied before Parse, so the later comparison uses
                    // pre-edit data even if Parse writes into existingUser.
                    var originalEmail = existingUser.Email;
                    var originalFirstName = existingUser.FirstName;
                    var originalLastName = existingUser.LastName;

                    // The parsed user is the object saved, compared and described in the events.
                    var user = _modelFactory.Parse(model, existingUser);

                    // The save result selects between the success and failure branches.
                    var result = await _userService.UpdateAsync(user);

                    if (result.Succeeded)
                    {
                        // Empty role arrays are passed because this action changes no roles. The
                        // first returned flag is therefore false, and the message reports either a
                        // profile update or a plain update.
                        var (hasChanges, hasProfileChanges, profileChanges, roleChanges) = DetermineUserChanges(
                            originalUserName, originalEmail, originalFirstName, originalLastName,
                            user, Array.Empty<string>(), Array.Empty<string>());

                        var updateMessage = GenerateUpdateMessage(user.UserName, hasChanges, hasProfileChanges);

                        // The profile change lines go into the success event; the role change list
                        // is empty here.
                        await _eventService.RaiseAsync(new UpdateUserSuccessEvent(sessionUsername, user.UserName, updateMessage, "System", false, User.FindFirst("client_id")?.Value, null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress(), profileChanges, roleChanges));

                        // The response is built from the saved user in the same profile shape that
                        // GetProfile returns.
                        return Ok(_modelFactory.CreateProfile(user));
                    }

                    var errorMessage = string.Join("; ", result.Errors.Select(e => e.Description.Replace("'", "")));
                    // Unlike the not-found case, this failure event carries the user's id and
                    // display name.
                    await _eventService.RaiseAsync(new UpdateUserFailureEvent(sessionUsername, user.UserName, errorMessage, false, User.FindFirst("client_id")?.Value, "System", null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress()));

                    return BadRequest("Unable to update user profile.", _modelFactory.Create(result.Errors));
                }

                var modelErrorMessage = string.Join("; ", ModelState.Values.SelectMany(v => v.Errors.Select(e => e.ErrorMessage)));
                // Validation failures name the caller as both actor and target.
                await _eventService.RaiseAsync(new UpdateUserFailureEvent(sessionUsername, sessionUsername, $"Model validation failed: {modelErrorMessage}", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                return BadRequest("Provided user profile is not valid.", _modelFactory.Create(ModelState));
            }
            catch (InvalidOperationException ioe)
            {
                await _eventService.RaiseAsync(new UpdateUserFailureEvent(sessionUsername, sessionUsername, ioe.Message.Replace("'", ""), false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                // Same InvalidOperationException-to-400 mapping as the other update actions.
                return BadRequest(ioe.Message);
            }
            catch (Exception ex)
            {
                await _eventService.RaiseAsync(new UpdateUserFailureEvent(sessionUsername, sessionUsername, $"Failed to update user profile: {ex.Message.Replace("'", "")}", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));
                return ServerError("Failed to update user profile.", ex);
            }
        }

        /// <summary>
        /// Shared by Put and PutByUserName. It applies the body to existingUser and saves it, then
        /// removes and adds roles until the stored set matches model.Roles, raising one success or
        /// failure event. Exceptions are not caught here and reach the calling action's handlers.
        /// </summary>
        private async Task<IActionResult> UpdateUserAsync(User existingUser, UserDetailsViewModel model)
        {
            // Resolves the caller's name again, independently of the calling action, for this
            // method's own events.
            var sessionUser = await _userService.FindByIdAsync(User.GetUserId());
            var sessionUsername = sessionUser?.UserName ?? User.GetUserName();

            // Track original values
            var originalUserName = existingUser.UserName;
            var originalEmail = existingUser.Email;
            var originalFirstName = existingUser.FirstName;
            var originalLastName = existingUser.LastName;

            var user = _modelFactory.Parse(model, existingUser);

            // Roles are read before saving so the diff reflects stored state. If the as cast
            // yields null, or model.Roles is null, Except throws ArgumentNullException, which the
            // caller turns into a 500.
            var existingRoles = await _userService.GetRolesAsync(existingUser) as IList<string>;

            // Set differences: stored [Admin, Editor] and requested [Editor, Viewer] give
            // rolesToRemove [Admin] and rolesToAdd [Viewer]. Equal sets give two empty arrays and
            // no role calls. Except uses default string equality and drops duplicates.
            var rolesToRemove = existingRoles.Except(model.Roles).ToArray();
            var rolesToAdd = model.Roles.Except(existingRoles).ToArray();

            // The profile is saved first, so if a later role call fails, this save stays in place
            // and the response is still a 400.
            var result = await _userService.UpdateAsync(user);

            if (result.Succeeded)
            {
                // Removal runs before addition, and a failed removal returns at once, so no roles
                // are added even though the profile change is already saved.
                if (rolesToRemove.Any())
                {
                    result = await _userService.RemoveFromRolesAsync(user, rolesToRemove);

                    if (!result.Succeeded)
                    {
                        var errorMessage = string.Join("; ", result.Errors.Select(e => e.Description.Replace("'", "")));
                        await _eventService.RaiseAsync(new UpdateUserFailureEvent(sessionUsername, user.UserName, $"User updated but role removal failed: {errorMessage}", false, User.FindFirst("client_id")?.Value, "System", null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress()));

                        return BadRequest($"Unable to remove roles for user '{user.Id}'.", _modelFactory.Create(result.Errors));
                    }
                }

                // Reached only after removal succeeded or was not needed; result is overwritten so
                // each check looks at the latest call.
                if (rolesToAdd.Any())
                {
                    result = await _userService.AddToRolesAsync(user, rolesToAdd);

                    if (!result.Succeeded)
                    {
                        var errorMessage = string.Join("; ", result.Errors.Select(e => e.Description.Replace("'", "")));
                        await _eventService.RaiseAsync(new UpdateUserFailureEvent(sessionUsername, user.UserName, $"User updated but role addition failed: {errorMessage}", false, User.FindFirst("client_id")?.Value, "System", null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress()));

                        return BadRequest($"Unable to add roles for user '{user.Id}'.", _modelFactory.Create(result.Errors));
                    }
                }

                // The role arrays are passed so the success event lists what changed, for example
                // "removed: Admin" and "added: Viewer".
                var (hasChanges, hasProfileChanges, profileChanges, roleChanges) = DetermineUserChanges(
                    originalUserName, originalEmail, originalFirstName, originalLastName,
                    user, rolesToRemove, rolesToAdd);

                // The first flag is the role flag, so the message mentions roles only when some
                // were removed or added.
                var updateMessage = GenerateUpdateMessage(user.UserName, hasChanges, hasProfileChanges);

                await _eventService.RaiseAsync(new UpdateUserSuccessEvent(sessionUsername, user.UserName, updateMessage, "System", false, User.FindFirst("client_id")?.Value, null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress(), profileChanges, roleChanges));

                return Ok(_modelFactory.Create(user));
            }

            // Reached only when the profile save fails, before any role call has run.
            var errorMsg = string.Join("; ", result.Errors.Select(e => e.Description.Replace("'", "")));
            await _eventService.RaiseAsync(new UpdateUserFailureEvent(sessionUsername, user.UserName, errorMsg, false, User.FindFirst("client_id")?.Value, "System", null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress()));

            return BadRequest($"Unable to update user '{user.Id}'.", _modelFactory.Create(result.Errors));
        }

        /// <summary>
        /// Deletes a user by GUID id; requires the DeleteUser policy.
        /// </summary>
        [HttpDelete("{id:guid}", Name = "AuthenticationServer.DeleteUserById")]
        [Authorize(Policy = "DeleteUser")]
        public async Task<IActionResult> DeleteByUserId([Sanitize] string id)
        {
            var sessionUser = await _userService.FindByIdAsync(User.GetUserId());
            var sessionUsername = sessionUser?.UserName ?? User.GetUserName();

            try
            {
                if (ModelState.IsValid)
                {
                    // Only an existing user can be deleted; a missing one yields a 404 and a
                    // failure event without ids.
                    var user = await _userService.FindByIdAsync(id);

                    if (user == null)
                    {
                        await _eventService.RaiseAsync(new DeleteUserFailureEvent(sessionUsername, id, $"User {id} not found", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                        return NotFound($"User '{id}' not found.");
                    }

                    // Compares the target's id with the caller's id claim, so a caller cannot
                    // delete their own account.
                    if (user.Id == User.GetUserId())
                    {
                        await _eventService.RaiseAsync(new DeleteUserFailureEvent(sessionUsername, user.UserName, "Cannot delete the currently authenticated user", false, User.FindFirst("client_id")?.Value, "System", null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress()));

                        return BadRequest("Cannot delete the currently authenticated user.");
                    }

                    // Reached only for an existing user other than the caller.
                    var result = await _userService.DeleteAsync(user);

                    if (result.Succeeded)
                    {
                        await _eventService.RaiseAsync(new DeleteUserSuccessEvent(sessionUsername, user.UserName, "System", false, User.FindFirst("client_id")?.Value, null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress()));

                        // Success returns 200 with no body.
                        return Ok();
                    }

                    var errorMessage = string.Join("; ", result.Errors.Select(e => e.Description.Replace("'", "")));
                    await _eventService.RaiseAsync(new DeleteUserFailureEvent(sessionUsername, user.UserName, errorMessage, false, User.FindFirst("client_id")?.Value, "System", null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress()));

                    return BadRequest($"User '{id}' could not be deleted.", _modelFactory.Create(result.Errors));
                }

                // An invalid ModelState raises a failure event that names the path id before the
                // 400.
                await _eventService.RaiseAsync(new DeleteUserFailureEvent(sessionUsername, id, "Invalid model state", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                return BadRequest("Provided password is not valid.", _modelFactory.Create(ModelState));
            }
            catch (InvalidOperationException ioe)
            {
                // Only an InvalidOperationException becomes a 400; every other exception becomes a
                // 500 below.
                await _eventService.RaiseAsync(new DeleteUserFailureEvent(sessionUsername, id, ioe.Message.Replace("'", ""), false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));
                return BadRequest(ioe.Message);
            }
            catch (Exception ex)
            {
                await _eventService.RaiseAsync(new DeleteUserFailureEvent(sessionUsername, id, $"Failed to delete user: {ex.Message.Replace("'", "")}", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));
                return ServerError($"Failed to delete user '{id}'.", ex);
            }
        }

        /// <summary>
        /// Same checks, events and responses as DeleteByUserId, with the user found by name.
        /// </summary>
        [HttpDelete("{username}", Name = "AuthenticationServer.DeleteUserByUserName")]
        [Authorize(Policy = "DeleteUser")]
        public async Task<IActionResult> DeleteByUserName([Sanitize] string username)
        {
            var sessionUser = await _userService.FindByIdAsync(User.GetUserId());
            var sessionUsername = sessionUser?.UserName ?? User.GetUserName();

            try
            {
                if (ModelState.IsValid)
                {
                    var user = await _userService.FindByNameAsync(username);

                    if (user == null)
                    {
                        await _eventService.RaiseAsync(new DeleteUserFailureEvent(sessionUsername, username, $"User {username} not found", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                        return NotFound($"User '{username}' not found.");
                    }

                    // Same self-deletion guard as DeleteByUserId.
                    if (user.Id == User.GetUserId())
                    {
                        await _eventService.RaiseAsync(new DeleteUserFailureEvent(sessionUsername, user.UserName, "Cannot delete the currently authenticated user", false, User.FindFirst("client_id")?.Value, "System", null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress()));

                        return BadRequest("Cannot delete the currently authenticated user.");
                    }

                    var result = await _userService.DeleteAsync(user);

                    if (result.Succeeded)
                    {
                        await _eventService.RaiseAsync(new DeleteUserSuccessEvent(sessionUsername, user.UserName, "System", false, User.FindFirst("client_id")?.Value, null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress()));

                        return Ok();
                    }

                    var errorMessage = string.Join("; ", result.Errors.Select(e => e.Description.Replace("'", "")));
                    await _eventService.RaiseAsync(new DeleteUserFailureEvent(sessionUsername, user.UserName, errorMessage, false, User.FindFirst("client_id")?.Value, "System", null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress()));
                    return BadRequest($"User '{username}' could not be deleted.", _modelFactory.Create(result.Errors));
                }

                await _eventService.RaiseAsync(new DeleteUserFailureEvent(sessionUsername, username, "Invalid model state", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                return BadRequest("Provided password is not valid.", _modelFactory.Create(ModelState));
            }
            catch (InvalidOperationException ioe)
            {
                await _eventService.RaiseAsync(new DeleteUserFailureEvent(sessionUsername, username, ioe.Message.Replace("'", ""), false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));
                return BadRequest(ioe.Message);
            }
            catch (Exception ex)
            {
                await _eventService.RaiseAsync(new DeleteUserFailureEvent(sessionUsername, username, $"Failed to delete user: {ex.Message.Replace("'", "")}", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));
                return ServerError($"Failed to delete user '{username}'.", ex);
            }
        }

        /// <summary>
        /// Changes a target user's password from their current one. Only the class policy guards
        /// the route; the per-user rule is checked in code after the user is loaded.
        /// </summary>
        [HttpPost]
        [Route("/api/[controller]/{id:guid}/password", Name = "AuthenticationServer.ChangeUserPasswordById")]
        public async Task<IActionResult> ChangePassword([Sanitize] string id, [FromBody] ChangePasswordViewModel viewModel)
        {
            var sessionUser = await _userService.FindByIdAsync(User.GetUserId());
            var sessionUsername = sessionUser?.UserName ?? User.GetUserName();

            try
            {
                if (ModelState.IsValid)
                {
                    // The lookup precedes the permission check, so a missing user yields 404
                    // before any authorization decision is made.
                    var user = await _userService.FindByIdAsync(id);

                    if (user == null)
                    {
                        await _eventService.RaiseAsync(new ChangePasswordFailureEvent(sessionUsername, id, $"User {id} not found", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                        return NotFound($"User '{id}' not found.");
                    }

                    // Resource-based authorization: the "ChangePassword" policy is evaluated
                    // against the caller and the loaded target user.
                    var authResult = await _authService.AuthorizeAsync(User, user, "ChangePassword");
                    if (!authResult.Succeeded)
                    {
                        await _eventService.RaiseAsync(new ChangePasswordFailureEvent(sessionUsername, user.UserName, "Unauthorized to change password", false, User.FindFirst("client_id")?.Value, "System", null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress()));

                        // Forbid with this named scheme makes that scheme produce the 403
                        // response.
                        return Forbid("BearerIdentityServerAuthenticationJwt");
                    }

                    // Takes both the current and the new password from the body; a failed result
                    // is answered as a 400 with its errors and a failure event.
                    var result = await _userService.ChangePasswordAsync(user, viewModel.CurrentPassword, viewModel.Password);

                    if (result.Succeeded)
                    {
                        await _eventService.RaiseAsync(new ChangePasswordSuccessEvent(sessionUsername, user.UserName, "System", false, User.FindFirst("client_id")?.Value, null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress()));

                        return Ok();
                    }

                    var errorMessage = string.Join("; ", result.Errors.Select(e => e.Description.Replace("'", "")));
                    await _eventService.RaiseAsync(new ChangePasswordFailureEvent(sessionUsername, user.UserName, errorMessage, false, User.FindFirst("client_id")?.Value, "System", null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress()));

                    return BadRequest($"Password for user '{id}' could not be changed.", _modelFactory.Create(result.Errors));
                }

                // The invalid-model event names the path id and carries no user details.
                await _eventService.RaiseAsync(new ChangePasswordFailureEvent(sessionUsername, id, "Invalid model state", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                return BadRequest("Provided password is not valid.", _modelFactory.Create(ModelState));
            }
            catch (Exception ex)
            {
                // There is no separate InvalidOperationException handler here, so every exception
                // becomes a 500 after the failure event.
                await _eventService.RaiseAsync(new ChangePasswordFailureEvent(sessionUsername, id, $"Failed to change password: {ex.Message.Replace("'", "")}", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                return ServerError($"Failed to change password for user '{id}'.", ex);
            }
        }

        /// <summary>
        /// Same flow as ChangePassword, with the target found by user name.
        /// </summary>
        [HttpPost]
        [Route("/api/[controller]/{username}/password", Name = "AuthenticationServer.ChangeUserPasswordByUserName")]
        public async Task<IActionResult> ChangePasswordByUserName([Sanitize] string username, [FromBody] ChangePasswordViewModel viewModel)
        {
            var sessionUser = await _userService.FindByIdAsync(User.GetUserId());
            var sessionUsername = sessionUser?.UserName ?? User.GetUserName();

            try
            {
                if (ModelState.IsValid)
                {
                    var user = await _userService.FindByNameAsync(username);

                    if (user == null)
                    {
                        await _eventService.RaiseAsync(new ChangePasswordFailureEvent(sessionUsername, username, $"User {username} not found", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                        return NotFound($"User '{username}' not found.");
                    }

                    // Same resource-based check as ChangePassword, evaluated against the user
                    // found by name.
                    var authResult = await _authService.AuthorizeAsync(User, user, "ChangePassword");
                    if (!authResult.Succeeded)
                    {
                        await _eventService.RaiseAsync(new ChangePasswordFailureEvent(sessionUsername, user.UserName, "Unauthorized to change password", false, User.FindFirst("client_id")?.Value, "System", null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress()));

                        return Forbid("BearerIdentityServerAuthenticationJwt");
                    }

                    var result = await _userService.ChangePasswordAsync(user, viewModel.CurrentPassword, viewModel.Password);

                    if (result.Succeeded)
                    {
                        await _eventService.RaiseAsync(new ChangePasswordSuccessEvent(sessionUsername, user.UserName, "System", false, User.FindFirst("client_id")?.Value, null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress()));

                        return Ok();
                    }

                    var errorMessage = string.Join("; ", result.Errors.Select(e => e.Description.Replace("'", "")));
                    await _eventService.RaiseAsync(new ChangePasswordFailureEvent(sessionUsername, user.UserName, errorMessage, false, User.FindFirst("client_id")?.Value, "System", null, user.Id, user.DisplayName ?? user.UserName, HttpContext.GetClientIpAddress()));

                    return BadRequest($"Password for user '{username}' could not be changed.", _modelFactory.Create(result.Errors));
                }

                await _eventService.RaiseAsync(new ChangePasswordFailureEvent(sessionUsername, username, "Invalid model state", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));


                return BadRequest("Provided password is not valid.", _modelFactory.Create(ModelState));
            }
            catch (Exception ex)
            {
                // As in ChangePassword, every exception is reported as a 500 after a failure
                // event.
                await _eventService.RaiseAsync(new ChangePasswordFailureEvent(sessionUsername, username, $"Failed to change password: {ex.Message.Replace("'", "")}", false, User.FindFirst("client_id")?.Value, "System", null, null, null, HttpContext.GetClientIpAddress()));

                return ServerError($"Failed to change password for user '{username}'.", ex);
            }
        }

        /// <summary>
        /// Compares the four captured profile values with the updated user and renders the role
        /// diffs as text. The tuple holds the role flag, the profile flag, the profile change lines
        /// and the role change lines. Callers deconstruct the first element as hasChanges.
        /// </summary>
        private (bool hasChanges, bool hasProfileChanges, List<string> profileChanges, List<string> roleChanges) DetermineUserChanges(string originalUserName, string originalEmail, string originalFirstName, string originalLastName, User updatedUser, string[] rolesToRemove, string[] rolesToAdd)
        {
            // Derived from the role arrays alone, so profile edits never set it.
            var hasRoleChanges = rolesToRemove.Any() || rolesToAdd.Any();
            var profileChanges = new List<string>();
            var roleChanges = new List<string>();

            // Check profile changes
            if (originalUserName != updatedUser.UserName)
                profileChanges.Add($"username: {originalUserName} to {updatedUser.UserName}");
            // String != is ordinal and handles nulls; an email changed from old to new adds
            // "email: old to new", and a null original prints as empty text.
            if (originalEmail != updatedUser.Email)
                profileChanges.Add($"email: {originalEmail} to {updatedUser.Email}");
            if (originalFirstName != updatedUser.FirstName)
                profileChanges.Add($"first name: {originalFirstName} to {updatedUser.FirstName}");
            if (originalLastName != updatedUser.LastName)
                profileChanges.Add($"last name: {originalLastName} to {updatedUser.LastName}");

            // Track role changes
            if (rolesToRemove.Any())
                roleChanges.Add($"removed: {string.Join(", ", rolesToRemove)}");
            // With rolesToAdd [A, B] the entry is "added: A, B"; removals are listed before
            // additions.
            if (rolesToAdd.Any())
                roleChanges.Add($"added: {string.Join(", ", rolesToAdd)}");

            // True when at least one of the four fields differs.
            var hasProfileChanges = profileChanges.Any();
            return (hasRoleChanges, hasProfileChanges, profileChanges, roleChanges);
        }

        /// <summary>
        /// Picks one of four messages from the two flags. For user u1 with only role changes it
        /// returns "User u1 roles updated successfully". With neither flag it returns "User u1
        /// updated successfully".
        /// </summary>
        private string GenerateUpdateMessage(string username, bool hasRoleChanges, bool hasProfileChanges)
        {
            if (hasRoleChanges && hasProfileChanges)
                return $"User {username} profile and roles updated successfully";
            else if (hasRoleChanges)
                return $"User {username} roles updated successfully";
            else if (hasProfileChanges)
                return $"User {username} profile updated successfully";
            else
                return $"User {username} updated successfully";
        }

        /// <summary>
        /// Exposes this controller's typed logger to the base controller through its Logger
        /// property.
        /// </summary>
        protected override ILogger Logger => _logger;
    }
}
