/*
 * Reads and changes LDAP settings through a configuration service and maps them to response models
 * with an LDAP model factory. It covers the global settings (authentication mode, error display,
 * default access and server order) and create, read, update and delete for single server entries.
 * Each action checks ModelState, calls the service, and turns failed results into 404, 409 or 400
 * responses. Any exception becomes a ServerError. The settings PUT saves several values one after
 * another and returns at the first failure, so the saves made before it stay in effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Hal;
using Core;
using Core.Extensions;
using Core.Api.Controllers;
using Core.Api.Filters;
using Core.Api.ViewModels;
using Core.Attributes;
using Identity.Configuration;
using AuthenticationServer.ViewModels.Api.Ldap;
using Identity.Services;
using Identity.Models.Ldap;

namespace AuthenticationServer.Controllers.Api
{
    /// <summary>
    /// There is no Route on the class, so each action declares its full path. The EditLdapSettings
    /// policy applies to all of them.
    /// </summary>
    [Authorize(Policy = "EditLdapSettings")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class LdapController : BaseApiController
    {
        private readonly IConfigurationService _configurationService;
        private readonly ILdapModelFactory _modelFactory;

        public LdapController(IConfigurationService configurationService,
                              ILdapModelFactory modelFactory,
                              ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            _configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));

            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));

            // A null loggerFactory, or a null logger from CreateLogger, ends in
            // ArgumentNullException through ?. and ??. Logger is a get-only auto-property, so it
            // can only be set here in the constructor.
            this.Logger = loggerFactory?.CreateLogger<LdapController>() ?? throw new ArgumentNullException(nameof(loggerFactory));
        }

        /// <summary>
        /// Get current ldap settings.
        /// </summary>
        [HttpGet]
        [Route("/api/[controller]", Name = "AuthenticationServer.GetLdapSettings")]
        [ProducesResponseType(typeof(LdapSettingsViewModel), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get()
        {
            try
            {
                // The four settings are read one after another, not at the same time. The factory
                // then combines them into a single settings model.
                var servers = await _configurationService.GetLdapServerSettingsAsync();

                var authMode = await _configurationService.GetAuthenticationModeAsync();

                var displayErrors = await _configurationService.GetDisplayErrorsAsync();

                var defaultAccess = await _configurationService.GetDefaultAccessAsync();

                return Ok(_modelFactory.Create(servers, authMode, displayErrors, defaultAccess));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get ldap settings.", ex);
            }
        }

        /// <summary>
        /// Update ldap settings.
        /// </summary>
        [HttpPut]
        [Route("/api/[controller]", Name = "AuthenticationServer.UpdateLdapSettings")]
        [ProducesResponseType(typeof(LdapSettingsViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Put([FromBody] LdapSettingsInputViewModel viewModel)
        {
            try
            {
                // existing stays null unless an order was sent. When it is loaded, the same list
                // is used for validation here and for Parse further down, so the servers are read
                // only once.
                IList<LdapServerOptions> existing = null;
                // A null or empty ServerOrder means the server order is left as it is, and none of
                // the order checks run.
                var updateOrder = viewModel.ServerOrder != null && viewModel.ServerOrder.Any();

                if (updateOrder)
                {
                    existing = await _configurationService.GetLdapServerSettingsAsync();

                    // The order must name as many entries as there are servers. For example, with
                    // 3 configured servers and an order of 2 ids, this error is added.
                    if (existing.Count != viewModel.ServerOrder.Count)
                        ModelState.AddModelError("ServerOrder", "All ldap servers must have an order.");

                    // Each id in the order that matches no existing server Id gets its own error.
                    // For example, the order [a, x] against servers a and b adds "Ldap server 'x'
                    // was not found."
                    var notFound = viewModel.ServerOrder.Where(x => existing.All(e => e.Id != x)).ToList();
                    
                    notFound.ForEach(x => ModelState.AddModelError("ServerOrder", $"Ldap server '{x}' was not found."));
                }

                // ModelState holds the binding and validation errors and also any order errors
                // added above. Any of them stops every save.
                if (ModelState.IsValid)
                {
                    var authMode = await _configurationService.GetAuthenticationModeAsync();

                    // The new authentication mode is derived from the request together with the
                    // mode currently stored.
                    var newMode = _modelFactory.Parse(viewModel, authMode);

                    // The saves run in this order: mode, display errors, default access, then
                    // server order. Each failure returns 400 at once, and this action does nothing
                    // to undo the saves that came before it.
                    var resultMode = await _configurationService.SaveAuthenticationModeAsync(newMode);
                    if (!resultMode.Succeeded)
                        return BadRequest($"Ldap could not be {(viewModel.Enabled ? "enabled" : "disabled")}.", resultMode.Errors);

                    var resultDisplayErrors = await _configurationService.SaveDisplayErrorsAsync(viewModel.DisplayLdapErrors);
                    if (!resultDisplayErrors.Succeeded)
                        return BadRequest($"Ldap display errors could not be {(viewModel.DisplayLdapErrors ? "enabled" : "disabled")}.", resultDisplayErrors.Errors);

                    var resultDefaultAccess = await _configurationService.SaveDefaultAccessAsync(viewModel.DefaultAccess);
                    if (!resultDefaultAccess.Succeeded)
                        return BadRequest($"Ldap default access could not be set to {viewModel.DefaultAccess}.", resultDefaultAccess.Errors);

                    if (updateOrder)
                    {
                        // The new order is built from the request and the server list loaded
                        // during validation.
                        var newOrder = _modelFactory.Parse(viewModel, existing);

                        var resultOrder = await _configurationService.UpdateLdapServerOrderAsync(newOrder);
                        if (!resultOrder.Succeeded)
                            return BadRequest($"Ldap server order could not be updated.", resultOrder.Errors);
                    }

                    // The servers are read again so the response shows the saved order. The mode,
                    // display errors and default access are taken from values computed in this
                    // action or from the request, not read back from the service.
                    var updated = await _configurationService.GetLdapServerSettingsAsync();

                    return Ok(_modelFactory.Create(updated, newMode, viewModel.DisplayLdapErrors, viewModel.DefaultAccess));
                }

                // The whole ModelState is returned so the client sees every order and validation
                // error at once.
                return BadRequest("Provided options are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to update ldap settings.", ex);
            }
        }

        /// <summary>
        /// Get ldap setting servers.
        /// </summary>
        [HttpGet]
        [Route("/api/[controller]/Servers", Name = "AuthenticationServer.GetLdapServers")]
        [ProducesResponseType(typeof(ResourceCollection<LdapServerSettingsViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetServers()
        {
            try
            {
                var servers = await _configurationService.GetLdapServerSettingsAsync();

                return Ok(_modelFactory.Create(servers));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get ldap servers.", ex);
            }
        }

        /// <summary>
        /// Get ldap server setting.
        /// </summary>
        /// <param name="id">ldap server settings id</param>
        [HttpGet]
        [Route("/api/[controller]/Servers/{id}", Name = "AuthenticationServer.GetLdapServer")]
        [ProducesResponseType(typeof(LdapServerSettingsViewModel), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        [Decode]
        public async Task<IActionResult> GetServer([Sanitize]string id)
        {
            try
            {
                // An invalid ModelState gives 400 with its errors, and the service is not called.
                if (ModelState.IsValid)
                {

                    var server = await _configurationService.GetLdapServerSettingsByIdAsync(id);
                    // A null result from the service means the id is unknown, which gives 404.
                    if (server == null)
                        return NotFound($"Ldap server '{id}' was not found.");

                    return Ok(_modelFactory.Create(server));
                }

                return BadRequest("Provided ldap server is not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get ldap server '{id}'.", ex);
            }
        }

        /// <summary>
        /// Create ldap server setting
        /// </summary>
        [HttpPost]
        [Route("/api/[controller]/Servers", Name = "AuthenticationServer.CreateLdapServer")]
        [ProducesResponseType(typeof(LdapServerSettingsViewModel), 201)]
        [ProducesResponseType(typeof(ErrorViewModel), 409)]
        [ProducesResponseType(typeof(ErrorViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Post([FromBody] CreateLdapServerSettingsViewModel viewModel)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // The input is converted to a settings model first, because the model's Id is
                    // needed both for the Location route and for the messages.
                    var model = _modelFactory.Parse(viewModel);

                    var result = await _configurationService.CreateLdapServerSettingAsync(model);
                    if (result.Succeeded)
                    {
                        // Returns 201 with a Location built from the route values (the Ldap
                        // controller and the new Id) and the created model as the body.
                        return CreatedAtRoute(
                            new { controller = "Ldap", id = model.Id },
                            _modelFactory.Create(model)
                        );
                    }

                    // An already-exists failure is reported as 409 through AlreadyExists. Any
                    // other failed result falls through to the 400 below.
                    if(result.IsAlreadyExistsFailure())
                        return AlreadyExists($"Ldap server '{model?.Id}' already exists.", result.Errors);

                    return BadRequest("Ldap server could not be created.", result.Errors);
                }

                return BadRequest("Provided ldap server is not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to create ldap server.", ex);
            }
        }

        /// <summary>
        /// Update ldap server setting.
        /// </summary>
        /// <param name="id">ldap server setting id</param>
        [HttpPut]
        [Route("/api/[controller]/Servers/{id}", Name = "AuthenticationServer.UpdateLdapServer")]
        [ProducesResponseType(typeof(LdapServerSettingsViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 409)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        [Decode]
        public async Task<IActionResult> Put([Sanitize]string id, [FromBody] EditLdapServerSettingsViewModel viewModel)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // The server is looked up first so that an unknown id gives 404. The edit
                    // input is then merged onto the stored settings by Parse.
                    var existing = await _configurationService.GetLdapServerSettingsByIdAsync(id);
                    if (existing == null)
                        return NotFound($"Ldap server '{id}' was not found.");

                    var model = _modelFactory.Parse(viewModel, existing);

                    var result = await _configurationService.UpdateLdapServerSettingAsync(model);
                    if (result.Succeeded)
                        return Ok(_modelFactory.Create(model));

                    // Every failed update result is returned here as 400 with the service errors.
                    return BadRequest("Ldap server could not be updated.", result.Errors);
                }

                return BadRequest("Provided ldap server is not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to update ldap server '{id}'.", ex);
            }
        }

        /// <summary>
        /// Delete ldap server setting.
        /// </summary>
        /// <param name="id">Ldap server setting id.</param>
        [HttpDelete]
        [Route("/api/[controller]/Servers/{id}", Name = "AuthenticationServer.DeleteLdapServer")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        [Decode]
        public async Task<IActionResult> Delete([Sanitize]string id)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // No lookup is done beforehand. A missing server is detected from the result
                    // through IsNotFoundFailure, which gives 404, and any other failure gives 400.
                    var result = await _configurationService.DeleteLdapServerSettingAsync(id);
                    if (result.Succeeded)
                        return Ok();

                    if(result.IsNotFoundFailure())
                        return NotFound($"Ldap server '{id}' was not found.");

                    return BadRequest($"Ldap server '{id}' could not be deleted.", result.Errors);
                }

                return BadRequest("Provided ldap server is not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to delete ldap server '{id}'.", ex);
            }
        }

        /// <summary>
        /// This is set only in the constructor and overrides the base Logger used by the base
        /// controller's helpers.
        /// </summary>
        protected override ILogger Logger { get; }
    }
}
