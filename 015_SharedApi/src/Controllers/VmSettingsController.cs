/*
 * Returns the settings and status of one virtual machine, addressed by its system id. The single
 * action asks the system service for the settings and has the system model factory build the view
 * model. A null result or NotFoundException becomes a 404, a NotSupportedException a 400, and any
 * other exception a server error. The route sits under Systems, and the Swagger tag lists the
 * action with the Systems endpoints.
 */
using System;
using System.Threading.Tasks;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Shared.Api.ViewModels.Systems;
using Shared.Models;
using Shared.Services;
using Swashbuckle.AspNetCore.Annotations;

namespace Shared.Api.Controllers
{
    /// <summary>
    /// Provides a set of endpoints for the <see cref="VmSettingsController"/>.
    /// </summary>
    [Authorize("Api Policy")]
    [Consumes("application/json")]
    [Produces("application/hal+json", "application/json")]
    public class VmSettingsController : BaseApiController
    {
        private readonly ISystemService _service;
        private readonly ISystemModelFactory _modelFactory;

        public VmSettingsController(ISystemService service, ISystemModelFactory modelFactory, ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            _service = service ??
                throw new ArgumentNullException(nameof(service));

            _modelFactory = modelFactory ??
                throw new ArgumentNullException(nameof(modelFactory));

            Logger = loggerFactory.CreateLogger<SystemsController>();
        }

        /// <summary>
        /// Get virtual machine settings and status for a specific VM.
        /// </summary>
        [Authorize("ViewSystems")]
        [HttpGet]
        [Route("Systems/{id:guid}/[controller]", Name = "Shared.GetVmSettings")]
        [ProducesResponseType(typeof(VirtualMachineSettingsViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        [SwaggerOperation(Tags = new[] { "Systems" })]
        public async Task<IActionResult> GetVirtualMachineSettings(string id)
        {
            try
            {
                // The only bound value is the GUID-constrained route id, so there is no
                // model-state check before the service call.
                var virtualMachineSettings = await _service.GeVirtualMachineSettingsAsync(id);
                // A null result and a thrown NotFoundException both become a 404, each with its
                // own message.
                if (virtualMachineSettings is null)
                {
                    return NotFound($"Settings for virtual machine '{id}' were not found.");
                }
                // The route id is passed to the factory together with the settings it returned.
                return Ok(_modelFactory.Create(virtualMachineSettings, id));
            }
            catch (Core.Exceptions.NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (NotSupportedException ex)
            {
                return BadRequest(ex.Message);
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get settings for virtual system '" + id + "'.", ex);
            }
        }

        /// <summary>
        /// Get-only, set once in the constructor and supplied to the base controller.
        /// </summary>
        protected override ILogger Logger { get; }
    }    
}
