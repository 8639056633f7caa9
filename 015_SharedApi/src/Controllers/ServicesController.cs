/*
 * Exposes administrative endpoints for services: list all, fetch one by name, and start a
 * synchronization of the Analytic service. Each endpoint calls the configuration service. The two
 * reads pass the returned model to the model factory to build the view model. All three require
 * the "AdminServices" policy on top of the controller-wide API policy, and a failure ends either
 * as a 404 for an unknown name or as a server error.
 */
using System;
using System.Threading.Tasks;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Attributes;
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
    /// Provides a set of endpoints for the <see cref="Models.Service"/>.
    /// </summary>
    [Authorize("Api Policy")]
    [Consumes("application/json")]
    [Produces("application/hal+json", "application/json")]
    public class ServicesController : BaseApiController
    {
        private readonly IConfigurationService _configurationService;
        private readonly IModelFactory _modelFactory;

        public ServicesController(IConfigurationService configurationService, IModelFactory modelFactory, ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            _configurationService = configurationService ??
                throw new ArgumentNullException(nameof(configurationService));

            _modelFactory = modelFactory ??
                throw new ArgumentNullException(nameof(modelFactory));

            Logger = loggerFactory.CreateLogger<DataSourcesController>();
        }

        /// <summary>
        /// Gets all services.
        /// </summary>
        [Authorize("AdminServices")]
        [HttpGet]
        [Route("[controller]", Name = "Shared.GetServices")]
        [ProducesResponseType(typeof(ServiceViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get()
        {
            try
            {
                // The list endpoint takes no input, so it goes straight to the service. No null or
                // empty check is made, so whatever the service returns is handed to the factory.
                var services = await _configurationService.GetAllServicesAsync();
                var viewModel = _modelFactory.Create(services);
                return Ok(viewModel);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get services.", ex);
            }
        }

        /// <summary>
        /// Gets service by name.
        /// </summary>
        /// <param name="name">Service name.</param>
        [Authorize("AdminServices")]
        [HttpGet]
        [Route("[controller]/{name}", Name = "Shared.GetServiceByName")]
        [ProducesResponseType(typeof(ServiceDetailViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetByName([Sanitize] string name)
        {
            try
            {
                // A model-state error on the bound name stops the request with a 400 before the
                // service is called.
                if (!ModelState.IsValid)
                {
                    return BadRequest("Provided options are not valid.", ModelState);
                }

                var service = await _configurationService.FindServiceByNameAsync(name);
                // A null service means the name is unknown, and it becomes a 404 that repeats the
                // name.
                if (service is null)
                {
                    return NotFound($"Service '{name}' was not found.");
                }

                var viewModel = _modelFactory.Create(service);
                return Ok(viewModel);
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get service '{name}'.", ex);
            }
        }

        /// <summary>
        /// Starts a synchronization of the Analytic service and returns 200 with no body on
        /// success. Failure can arrive as an unsuccessful result or as a thrown exception, and both
        /// end in a server error with the same message.
        /// </summary>
        [Authorize("AdminServices")]
        [HttpPost]
        [Route("[controller]/Analytic/Sync", Name = "Shared.SynchronizeAnalyticService")]
        [ProducesResponseType(typeof(void), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Synchronize()
        {
            try
            {
                var result = await _configurationService.SynchronizeAnalyticServiceAsync();
                if (result.Succeeded)
                {
                    return Ok();
                }

                // The failed result is turned into an exception, so ServerError receives the same
                // kind of argument as in the catch block below.
                return ServerError("Failed to synchronize Analytic service.", result.Exception());
            }
            catch (Exception ex)
            {
                return ServerError("Failed to synchronize Analytic service.", ex);
            }
        }

        /// <summary>
        /// Get-only, set once in the constructor and supplied to the base controller.
        /// </summary>
        protected override ILogger Logger { get; }
    }
}
