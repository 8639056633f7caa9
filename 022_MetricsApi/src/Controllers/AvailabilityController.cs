namespace Metrics.Api.Controllers
{
    /// <summary>
    /// Exposes endpoints for accessing data availability for System(s) and System Metric(s).
    /// </summary>
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Metrics Api Policy")]
    [
        Microsoft.AspNetCore.Mvc.Produces("application/hal+json", "application/json"), 
        Microsoft.AspNetCore.Mvc.Consumes("application/json")
    ]
    public class AvailabilityController : Core.Api.Controllers.BaseApiController
    {
        private readonly Metrics.Api.ViewModels.IModelFactory _modelFactory;
        private readonly Metrics.Services.IMetricService _service;

        /// <summary>
        /// Initializes a new instance of the <see cref="AvailabilityController"/> class.
        /// </summary>
        /// <param name="service">The service abstraction.</param>
        /// <param name="modelFactory">The model factory for creating HAL resources.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        public AvailabilityController(Metrics.Services.IMetricService service, Metrics.Api.ViewModels.IModelFactory modelFactory, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            // Null dependencies fail when the controller is built rather than on the first request
            // that uses them.
            _service = service ?? throw new System.ArgumentNullException(nameof(service));
            _modelFactory = modelFactory ?? throw new System.ArgumentNullException(nameof(modelFactory));

            // Overrides the base Logger so entries carry this controller's category.
            Logger = loggerFactory.CreateLogger<AvailabilityController>();
        }

        /// <inheritdoc />
        protected override Microsoft.Extensions.Logging.ILogger Logger { get; }

        /// <summary>
        /// Gets information about the available time ranges for the provided System.
        /// </summary>
        /// <param name="id">The identifier of a System for which to get availability.</param>
        /// <response code="200">If the call is successful and System data is available.</response>
        /// <response code="400">If the parameters for customization of the response are not valid.</response>
        /// <response code="404">If the System with the provided identifier does not exist.</response>
        /// <response code="500">If there is a problem with the service.</response>
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "ViewMetrics")]
        [Microsoft.AspNetCore.Mvc.HttpGet("Systems/{id:guid}/[controller]", Name = "Metrics.GetSystemDataAvailability")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Hal.ResourceCollection<Metrics.Api.ViewModels.Metrics.MetricGroupDataAvailabilityViewModel>), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Core.Api.ViewModels.ErrorViewModel), 404)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Core.Api.ViewModels.InvalidInputViewModel), 400)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Core.Api.ViewModels.ErrorsViewModel), 500)]
        public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.IActionResult> Availability(string id)
        {
            // Specific catches must precede the System.Exception catch. C# rejects a catch for a
            // derived type placed after its base type.
            try
            {
                // The guid route constraint means a non-guid id never reaches this action. The
                // service signals an unknown system by throwing NotFoundException.
                var availability = await _service.GetAvailabilityForSystemAsync(id);
                return Ok(_modelFactory.Create(availability, id));
            }
            catch (Core.Exceptions.NotFoundException ex)
            {
                // The exception message is passed through unchanged as the 404 body.
                return NotFound(ex.Message);
            }
            catch (System.Exception ex)
            {
                // Every other failure becomes a 500. The exception goes along with a message
                // naming the system.
                return ServerError($"Failed to get data availability for system '{id}'.", ex);
            }
        }

        /// <summary>
        /// Gets information about the available time ranges for a metric group for the provided System.
        /// </summary>
        /// <param name="id">The identifier of a system for which to get availability.</param>
        /// <param name="groupName">The name of the metric group.</param>
        /// <response code="200">If the call is successful and System data is available.</response>
        /// <response code="400">If the parameters for customization of the response are not valid.</response>
        /// <response code="404">If the System with the provided identifier or the group name that isn't available to the System.</response>
        /// <response code="500">If there is a problem with the service.</response>
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "ViewMetrics")]
        [Microsoft.AspNetCore.Mvc.HttpGet("Systems/{id:guid}/Groups/{groupName}/[controller]", Name = "Metrics.GetGroupDataAvailability")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Hal.ResourceCollection<Metrics.Api.ViewModels.Metrics.MetricGroupDataAvailabilityViewModel>), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Core.Api.ViewModels.ErrorViewModel), 404)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Core.Api.ViewModels.InvalidInputViewModel), 400)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Core.Api.ViewModels.ErrorsViewModel), 500)]
        public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.IActionResult> AvailabilityForMetricGroup(string id, [Core.Attributes.Sanitize] string groupName)
        {
            try
            {
                // Validation runs before the service call, so a groupName rejected during binding
                // gives a 400 and never reaches the service.
                if (!ModelState.IsValid)
                {
                    return BadRequest("Provided options are not valid.", ModelState);
                }

                // An unknown system or a group the system does not have is expected to surface as
                // NotFoundException, which gives a 404.
                var availability = await _service.GetAvailabilityForMetricGroupAsync(id, groupName);
                // The group name is passed on so the resource is built for this group as well as
                // the system.
                return Ok(_modelFactory.Create(availability, id, groupName));
            }
            catch (Core.Exceptions.NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (System.Exception ex)
            {
                // The message names both the group and the system so a 500 can be traced to the
                // exact request.
                return ServerError($"Failed to get data availability for metric group '{groupName}' and system '{id}'.", ex);
            }
        }
    }
}
