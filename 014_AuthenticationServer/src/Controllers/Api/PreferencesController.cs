/*
 * Lets the signed-in user read and update their own preferences, always keyed by the user id taken
 * from the request principal. Reads call UserService and map the result through the model factory.
 * A NotFoundException becomes 404 and any other exception becomes a server error. Both write
 * actions also raise an audit event through IEventService on every outcome they handle: success,
 * service failure, invalid model state, not-found and unexpected exception. Each event carries the
 * session username, the client_id claim and the client IP. The write actions look up the session
 * user before their try block so that its username and display name are available to all of these
 * audit events.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using Duende.IdentityServer.Services;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using AuthenticationServer.Events;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Attributes;
using Core.Api.Extensions;
using Core.Exceptions;
using Identity.Services;
using AuthenticationServer.ViewModels.Api;
using AuthenticationServer.Extensions;

namespace AuthenticationServer.Controllers.Api
{
	/// <summary>
	/// The "Api Policy" applies to all four actions. Every route sits under
	/// /api/Profile/Preferences.
	/// </summary>
	[Authorize(Policy = "Api Policy")]
    [Route("/api/Profile/[controller]")]
    [Produces("application/hal+json", "application/json")]
    public class PreferencesController : BaseApiController
    {
        private readonly IModelFactory _modelFactory;
        private readonly UserService _userService;
        private readonly IEventService _eventService;
        private readonly ILogger<PreferencesController> _logger;

        protected override ILogger Logger => _logger;

        public PreferencesController(
            IModelFactory modelFactory,
            ILoggerFactory loggerFactory,
			UserService userService,
			IEventService eventService)
            : base(loggerFactory)
        {
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
            // The factory is null-checked with ?. so that a missing factory throws
            // ArgumentNullException instead of a null reference.
            _logger = loggerFactory?.CreateLogger<PreferencesController>() ?? throw new ArgumentNullException(nameof(loggerFactory));
        }


        #region GetPreferences
        /// <summary>
        /// Retrieves a set of known user preferences.
        /// </summary>
        /// <returns>User preferences</returns>
        [HttpGet]
        [Route("/api/Profile/[controller]", Name = nameof(AuthenticationServer) + "." + nameof(GetPreferences))]
        [Consumes("application/json")]
        [ProducesResponseType(typeof(Hal.ResourceCollection<PreferenceViewModel>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(InvalidInputViewModel), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetPreferences()
        {
            try
            {
                // The user id always comes from the authenticated principal, never from the route,
                // so a caller can only read their own preferences.
                var preferences = await _userService.GetUserPreferencesAsync(User.GetUserId());
                return Ok(_modelFactory.Create(preferences));
            }
            catch (NotFoundException nfe)
            {
                // A NotFoundException raised by the service, for example for an unknown user, is
                // passed whole to the NotFound response.
                return NotFound(nfe);
            }
            catch (Exception e)
            {
                return ServerError("Error occurred", e);
            }
        }
        #endregion

        #region GetPreference
        /// <summary>
        /// Retrieves the requested user preference.
        /// </summary>
        /// <param name="preferenceKey">Name of the preference</param>
        /// <returns>User preference</returns>
        [HttpGet]
        [Consumes("application/json")]
        [Route("/api/Profile/[controller]/{preferenceKey}", Name = nameof(AuthenticationServer) + "." + nameof(GetPreference))]
        [ProducesResponseType(typeof(PreferenceViewModel), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(InvalidInputViewModel), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> GetPreference([Sanitize]string preferenceKey)
        {
            try
            {
                // When model binding or validation has recorded errors, the service is skipped and
                // a 400 is returned that carries the model-state errors built by the factory.
                if (ModelState.IsValid)
                {
                    var preference = await _userService.GetUserPreferenceAsync(User.GetUserId(), preferenceKey);
                    // A missing key is answered with its own 404 message that names the key,
                    // separate from the exception path below.
                    if (preference == null)
                    {
                        return NotFound($"User preference '{preferenceKey}' was not found.");
                    }
                    return Ok(_modelFactory.Create(preference));
                }
                else
                {
                    return BadRequest("Provided input is not valid.", _modelFactory.Create(this.ModelState));
                }
            }
            catch (NotFoundException nfe)
            {
                return NotFound(nfe);
            }
            catch (Exception e)
            {
                return ServerError("Error occurred", e);
            }
        }
        #endregion

        #region PutPreferences
        /// <summary>
        /// Updates a set of user preferences.
        /// </summary>
        /// <returns>User preferences</returns>
        [HttpPut]
        [Route("/api/Profile/[controller]", Name = nameof(AuthenticationServer) + "." + nameof(PutPreferences))]
        [Consumes("application/json")]
        [ProducesResponseType(typeof(Hal.ResourceCollection<PreferenceViewModel>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(InvalidInputViewModel), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> PutPreferences([FromBody] IList<PreferenceViewModel> valuesViewModel)
		{
			// Add audit log entry
			var sessionUser = await _userService.FindByIdAsync(User.GetUserId());
			// Falls back to the name claim on the principal when FindByIdAsync returns null, so
			// every audit event still carries a username.
			var sessionUsername = sessionUser?.UserName ?? User.GetUserName();
			
			try
			{
				if (ModelState.IsValid)
				{
					// Converts the incoming view models into domain preferences. The converted
					// list, not the raw input, is what gets saved, counted and audited.
					var inputPreferences = _modelFactory.Parse(valuesViewModel);

					var result = await _userService.SaveUserPreferencesAsync(User.GetUserId(), inputPreferences);
					if (result.Succeeded)
					{
						// Audit success
						var preferencesChanged = string.Join(", ", inputPreferences.Select(p => $"{p.Key}={p.Value}"));
						// Argument order differs between the two event types:
						// UpdateUserSuccessEvent takes "System" before the client_id, while
						// UpdateUserFailureEvent takes it after. Keep this order when editing
						// either call.
						await _eventService.RaiseAsync(
							new UpdateUserSuccessEvent(sessionUsername, sessionUsername, $"User {sessionUsername} updated {inputPreferences.Count} preferences successfully: [{preferencesChanged}]", "System", false, User.FindFirst("client_id")?.Value, null, User.GetUserId(), sessionUser?.DisplayName ?? sessionUsername, HttpContext.GetClientIpAddress(), null, null, null));

						// The response is built from the parsed input rather than reloaded from
						// storage.
						return Ok(_modelFactory.Create(inputPreferences));
					}
					else
					{
						// Single quotes are removed from each error text before it is embedded in
						// the audit message.
						var errors = string.Join("; ", result.Errors.Select(e => e.ToString().Replace("'", "")));
						var preferencesAttempted = string.Join(", ", inputPreferences.Select(p => $"{p.Key}={p.Value}"));
						await _eventService.RaiseAsync(
							new UpdateUserFailureEvent(sessionUsername, sessionUsername, $"User preferences could not be updated [{preferencesAttempted}]: {errors}", false, User.FindFirst("client_id")?.Value, "System", null, User.GetUserId(), sessionUser?.DisplayName ?? sessionUsername, HttpContext.GetClientIpAddress(), null));

						// The response returns the raw result errors, while the audit event
						// receives only their joined, quote-stripped text.
						return BadRequest("User preferences could not be updated.", result.Errors);
					}
				}
				else
				{
					var modelErrors = string.Join("; ", ModelState.Values.SelectMany(v => v.Errors.Select(e => e.ErrorMessage)));
					// valuesViewModel can be null when the body failed to bind, so the audit
					// message falls back to "unknown preferences" instead of enumerating it.
					var preferencesProvided = valuesViewModel != null ? string.Join(", ", valuesViewModel.Select(p => $"{p.Key}={p.Value}")) : "unknown preferences";
					await _eventService.RaiseAsync(
						new UpdateUserFailureEvent(sessionUsername, sessionUsername, $"Model validation failed for preferences [{preferencesProvided}]: {modelErrors}", false, User.FindFirst("client_id")?.Value, "System", null, User.GetUserId(), sessionUser?.DisplayName ?? sessionUsername, HttpContext.GetClientIpAddress(), null));
					
					return BadRequest("Provided input is not valid.", _modelFactory.Create(this.ModelState));
				}
			}
			catch (NotFoundException nfe)
			{
				await _eventService.RaiseAsync(
					new UpdateUserFailureEvent(sessionUsername, sessionUsername, $"User not found: {nfe.Message.Replace("'", "")}", false, User.FindFirst("client_id")?.Value, "System", null, User.GetUserId(), null, HttpContext.GetClientIpAddress(), null));
				return NotFound(nfe);
			}
			catch (Exception e)
			{
				await _eventService.RaiseAsync(
					new UpdateUserFailureEvent(sessionUsername, sessionUsername, $"Error updating user preferences: {e.Message.Replace("'", "")}", false, User.FindFirst("client_id")?.Value, "System", null, User.GetUserId(), null, HttpContext.GetClientIpAddress(), null));
				// The audit event is raised before the server-error response is returned, so any
				// failure in RaiseAsync escapes this handler.
				return ServerError("Error occurred", e);
			}
		}

        /// <summary>
        /// Updates a user's preference.
        /// </summary>
        /// <param name="preferenceKey">Name of the preference</param>
        /// <param name="value">Value of the preference</param>
        /// <returns>User preference</returns>
        [HttpPut]
        [Route("/api/Profile/[controller]/{preferenceKey}", Name = nameof(AuthenticationServer) + "." + nameof(PutPreference))]
        [Consumes("text/plain")]
        [ProducesResponseType(typeof(PreferenceViewModel), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(InvalidInputViewModel), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(ErrorViewModel), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(ErrorsViewModel), StatusCodes.Status500InternalServerError)]
        public async Task<IActionResult> PutPreference([Sanitize] string preferenceKey, [Sanitize][Required][FromBody] string value)
        {
			// Add audit log entry
			var sessionUser = await _userService.FindByIdAsync(User.GetUserId());
			// Same lookup as in PutPreferences: the claim-based username is used when the user
			// record is not found.
			var sessionUsername = sessionUser?.UserName ?? User.GetUserName();
			
			try
			{
				if (ModelState.IsValid)
				{
					// Builds the domain preference directly from the route key and the plain-text
					// body, without going through the model factory.
					var inputPreference = new Identity.Models.Preference { Key = preferenceKey, Value = value };
					var result = await _userService.SaveUserPreferenceAsync(User.GetUserId(), inputPreference);

					if (result.Succeeded)
					{
						// Audit success
						await _eventService.RaiseAsync(
							new UpdateUserSuccessEvent(sessionUsername, sessionUsername, $"User {sessionUsername} updated preference successfully: [{preferenceKey}={value}]", "System", false, User.FindFirst("client_id")?.Value, null, User.GetUserId(), sessionUser?.DisplayName ?? sessionUsername, HttpContext.GetClientIpAddress(), null, null, null));

						// Unlike the other endpoints, the domain Preference object is returned
						// as-is rather than mapped to a view model.
						return Ok(inputPreference);
					}
					else
					{
						// The same quote stripping as in PutPreferences, so error text fits inside
						// the audit message.
						var errors = string.Join("; ", result.Errors.Select(e => e.ToString().Replace("'", "")));
						await _eventService.RaiseAsync(
							new UpdateUserFailureEvent(sessionUsername, sessionUsername, $"User preference could not be updated [{preferenceKey}={value}]: {errors}", false, User.FindFirst("client_id")?.Value, "System", null, User.GetUserId(), sessionUser?.DisplayName ?? sessionUsername, HttpContext.GetClientIpAddress(), null));

						return BadRequest("User preference could not be updated.", result.Errors);
					}
				}
				else
				{
					// Flattens every model-state error into one "; "-separated string. For
					// example, a missing body caught by [Required] shows up here alongside the
					// literal "null" for the value.
					var modelErrors = string.Join("; ", ModelState.Values.SelectMany(v => v.Errors.Select(e => e.ErrorMessage)));
					await _eventService.RaiseAsync(
						new UpdateUserFailureEvent(sessionUsername, sessionUsername, $"Model validation failed for preference [{preferenceKey}={value ?? "null"}]: {modelErrors}", false, User.FindFirst("client_id")?.Value, "System", null, User.GetUserId(), sessionUser?.DisplayName ?? sessionUsername, HttpContext.GetClientIpAddress(), null));
					
					return BadRequest("Provided input is not valid.", _modelFactory.Create(this.ModelState));
				}
			}
			catch (NotFoundException nfe)
			{
				// The audit message records the attempted key and value together with the
				// quote-stripped exception text.
				await _eventService.RaiseAsync(
					new UpdateUserFailureEvent(sessionUsername, sessionUsername, $"User not found for preference [{preferenceKey}={value ?? "null"}]: {nfe.Message.Replace("'", "")}", false, User.FindFirst("client_id")?.Value, "System", null, User.GetUserId(), null, HttpContext.GetClientIpAddress(), null));
				return NotFound(nfe);
			}
			catch (Exception e)
			{
				// Unexpected exceptions are audited with the attempted key and value, then turned
				// into a server-error response.
				await _eventService.RaiseAsync(
					new UpdateUserFailureEvent(sessionUsername, sessionUsername, $"Error updating preference [{preferenceKey}={value ?? "null"}]: {e.Message.Replace("'", "")}", false, User.FindFirst("client_id")?.Value, "System", null, User.GetUserId(), null, HttpContext.GetClientIpAddress(), null));
				return ServerError("Error occurred", e);
			}
		}
		#endregion

	}
}
