/*
 * Lets callers read the current license status and replace the license key. Both actions go
 * through the configuration service and use the model factory in both directions. The factory
 * parses the incoming view model into a plain key string and builds the status view model from the
 * service's result. A rejected save gives a 400 with the result's errors, a null status a 404, and
 * an exception a server error.
 */
using System;
using System.Threading.Tasks;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Shared.Api.ViewModels;
using Shared.Api.ViewModels.Configuration;
using Shared.Services;

namespace Shared.Api.Controllers
{
    /// <summary>
    /// Provides a set of endpoints for the <see cref="Models.License"/>.
    /// </summary>
    [Authorize("Api Policy")]
    [Consumes("application/json")]
    [Produces("application/hal+json", "application/json")]
    public class LicenseController : BaseApiController
    {
        private readonly IConfigurationService _service;
        private readonly IModelFactory _modelFactory;

        public LicenseController(IConfigurationService service, IModelFactory modelFactory, ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            _service = service ??
                throw new ArgumentNullException(nameof(service));

            _modelFactory = modelFactory ??
                throw new ArgumentNullException(nameof(modelFactory));

            Logger = loggerFactory.CreateLogger<LicenseController>();
        }

        /// <summary>
        /// Update the license key at the end of next Insights recording window. Requires pm-services and data-collector restart.
        /// </summary>
        /// <param name="viewModel">License model with license key.</param>
        [Authorize("EditLicense")]
        [HttpPut]
        [Route("[controller]", Name = "Shared.PutLicense")]
        [ProducesResponseType(200)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Put([FromBody] LicenseKeyViewModel viewModel)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest("Provided license key is not valid.", ModelState);
                }

                // Model state is checked first, so the factory only parses a view model that
                // passed binding and validation.
                string licenseKey = _modelFactory.Parse(viewModel);
                // The save reports success or failure through a Core.Result rather than by
                // throwing. Only thrown exceptions reach the catch block.
                Core.Result updateResult = await _service.SaveLicenseKeyAsync(licenseKey);
                if (updateResult.Succeeded)
                {
                    return Ok();
                }

                // A rejected key is treated as bad input, so the result's errors are returned with
                // a 400 instead of a 500.
                return BadRequest("License key could not be updated.", updateResult.Errors);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to update license key.", ex);
            }
        }

        /// <summary>
        /// Get the current state, alert thresholds and expiry of Insights license.
        /// </summary>
        [Authorize("ViewLicense")]
        [HttpGet]
        [Route("[controller]", Name = "Shared.GetLicense")]
        [ProducesResponseType(typeof(LicenseStatusViewModel), 200)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get()
        {
            try
            {
                // This action binds no parameters, so there is no model-state check before the
                // service call.
                var licenseStatus = await _service.GetLicenseStatusAsync();
                // A null status becomes a 404. Only a non-null status reaches the factory.
                if (licenseStatus is null)
                {
                    return NotFound("License status could not be found.");
                }

                var viewModel = _modelFactory.Create(licenseStatus);
                return Ok(viewModel);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get license status.", ex);
            }
        }

        /// <summary>
        /// Get-only, set once in the constructor and supplied to the base controller.
        /// </summary>
        protected override ILogger Logger { get; }
    }
}
