/*
 * Serves HTTP endpoints that read and replace configuration settings, and "Calibration" is the
 * only settings group id these actions recognise. A read asks IConfigurationService for the stored
 * calibration settings and has IModelFactory turn them into the response model. A write runs the
 * other way: the factory parses the request body, the service saves the result, and the saved
 * settings are returned. Every action wraps its work in a try/catch, so an unexpected exception
 * becomes a server error through the base controller. The class-level policy and each action's
 * view or edit policy must both be satisfied.
 */
using Hal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Predictor.Api.Controllers.Query;
using Predictor.Api.Services;
using Predictor.Api.ViewModels;
using Predictor.Api.ViewModels.Configuration;
using Predictor.Services;
using System;
using System.Threading.Tasks;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Attributes;

namespace Predictor.Api.Controllers
{
    [Authorize(Policy = "Plans Api Policy")]
    [Route("[controller]")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class SettingsController : BaseApiController
    {
        /// <summary>
        /// Supplies the stored calibration settings and persists replacements; only the by-id and
        /// replace actions use it.
        /// </summary>
        private readonly IConfigurationService _service;
        /// <summary>
        /// Converts between domain settings and view models in both directions, and builds the
        /// settings collection.
        /// </summary>
        private readonly IModelFactory _modelFactory;

        public SettingsController(IConfigurationService service, IModelFactory modelFactory, ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            // Null dependencies are rejected at construction, so the actions never need to check
            // for them.
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            // Gives the get-only Logger property a logger under this controller's category; a
            // get-only property can only be set here.
            Logger = loggerFactory.CreateLogger<SettingsController>();
        }

        /// <summary>
        /// Get all configuration settings
        /// </summary>
        /// <returns></returns>
        /// <response code="200">Collection of settings</response>
        /// <response code="500">Failed to get settings</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet(Name = "Predictor.GetSettings")]
        [ProducesResponseType(typeof(ResourceCollection<SettingsViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public IActionResult Get()
        {
            try
            {
                // The service is not called here: the factory receives a fixed one-element array
                // of group names.
                return Ok(_modelFactory.CreateSettings(new[] { "Calibration" }));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get settings.", ex);
            }
        }

        /// <summary>
        /// Get configuration settings with the specified ID
        /// </summary>
        /// <param name="id">Unique identifier of a setting</param>
        /// <returns></returns>
        /// <response code="200">Collection of settings</response>
        /// <response code="400">Provided details are invalid</response>
        /// <response code="404">No settings were found with the specified ID</response>
        /// <response code="500">Failed to get settings</response>
        [Authorize(Policy = "ViewPlans")]
        [HttpGet("{id}", Name = "Predictor.GetSetting")]
        [ProducesResponseType(typeof(SettingsViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetById([Sanitize] string id)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    // The ordinal, case-insensitive comparison means "calibration" and
                    // "CALIBRATION" both match, while any other id, including an empty one, falls
                    // through to the 404.
                    if (id.Equals("Calibration", StringComparison.OrdinalIgnoreCase))
                    {
                        var settings = await _service.GetCalibrationSettingsAsync();
                        return Ok(_modelFactory.Create(settings));
                    }
                    return NotFound($"'{id}' settings were not found.");
                }
                // Invalid model state returns 400 with the state's errors, before the id is even
                // examined.
                return BadRequest("Provided settings are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                // The id is echoed in the error message, so the response names the group that
                // failed.
                return ServerError($"Failed to get '{id}' settings.", ex);
            }
        }

        /// <summary>
        /// Replaces all calibration settings with the specified ID
        /// </summary>
        /// <param name="id">Unique identifier of a setting group</param>
        /// <param name="viewModel">Settings details</param>
        /// <returns></returns>
        /// <response code="200">Setting was sucessfully updated</response>
        /// <response code="400">Provided details are invalid</response>
        /// <response code="404">No settings were found with the specified ID</response>
        /// <response code="500">Failed to update setting</response>
        [Authorize(Policy = "EditPlans")]
        [HttpPut("{id}")]
        [ProducesResponseType(typeof(SettingsViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Put([Sanitize] string id, [FromBody] CalibrationSettingsViewModel viewModel)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    if (id.Equals("Calibration", StringComparison.OrdinalIgnoreCase))
                    {
                        // The parsed settings object is both what gets saved and what is echoed
                        // back on success.
                        var settings = _modelFactory.Parse(viewModel);
                        var result = await _service.SaveCalibrationSettingsAsync(settings);
                        // A save that reports failure is a 400 carrying the service's errors, not
                        // a 500; only thrown exceptions reach the catch below.
                        if (result.Succeeded)
                        {
                            // The response is built from the parsed input, not from a fresh read
                            // of storage.
                            return Ok(_modelFactory.Create(settings));
                        }
                        return BadRequest($"'{id}' settings could not be updated.", result.Errors);
                    }
                    return NotFound($"'{id}' settings were not found.");
                }
                return BadRequest("Provided settings are not valid.", ModelState);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to update '{id}' settings.", ex);
            }
        }

        /// <summary>
        /// Overrides the base controller's logger so its log entries use this controller's
        /// category.
        /// </summary>
        protected override ILogger Logger { get; }
    }
}
