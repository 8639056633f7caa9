namespace Metrics.Api.Controllers
{
    /// <summary>
    /// Exposes endpoints for accessing Metric Groups associated to Managed Systems.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Metrics Api Policy")]
    [
        Microsoft.AspNetCore.Mvc.Produces("application/hal+json", "application/json"),
        Microsoft.AspNetCore.Mvc.Consumes("application/json")
    ]
    public class GroupsController : Core.Api.Controllers.BaseApiController
    {
        private readonly Metrics.Api.ViewModels.IModelFactory _modelFactory;
        private readonly Metrics.Services.IMetricService _metricService;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupsController" /> class.
        /// </summary>
        /// <param name="metricService">The metric service abstraction.</param>
        /// <param name="modelFactory">The model factory for creating HAL resources.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        public GroupsController(Metrics.Services.IMetricService metricService, Metrics.Api.ViewModels.IModelFactory modelFactory, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            // Null dependencies fail at construction rather than on first use.
            _metricService = metricService ?? throw new System.ArgumentNullException(nameof(metricService));
            _modelFactory = modelFactory ?? throw new System.ArgumentNullException(nameof(modelFactory));
            // The throw-expression reports a null loggerFactory as ArgumentNullException instead
            // of letting CreateLogger fail on a null reference.
            Logger = loggerFactory == null
                ? throw new System.ArgumentNullException(nameof(loggerFactory))
                : loggerFactory.CreateLogger<GroupsController>();
        }

        /// <inheritdoc />
        protected override Microsoft.Extensions.Logging.ILogger Logger { get; }

        /// <summary>
        /// Gets information about all Metric Groups and their associated Metrics for the System with the provided identifier.
        /// </summary>
        /// <param name="systemId">The identifier of the System for which you want to get all Metric Groups.</param>
        /// <param name="parameters">A query string containing parameters for the system.</param>
        /// <response code="200">If the call is successful.</response>
        /// <response code="400">If there are invalid parameters specifying values for metric groups.</response>
        /// <response code="500">If there is a problem with the service.</response>
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "ViewMetrics")]
        [Microsoft.AspNetCore.Mvc.HttpGet("Systems/{systemId:guid}/[controller]", Name = "Metrics.GetGroups")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Hal.ResourceCollection<Shared.Api.ViewModels.Metrics.GroupViewModel>), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Core.Api.ViewModels.ErrorsViewModel), 500)]
        public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.IActionResult> Get(string systemId, Metrics.Api.Controllers.Query.GetMetricGroupParameters parameters)
        {
            // This action has no NotFoundException catch, so every failure here, including one of
            // that type, is returned as a 500.
            try
            {
                // The query parameters are bound and validated before this point. Invalid values
                // give a 400 without calling the service.
                if (!ModelState.IsValid)
                {
                    return BadRequest("Provided options are not valid.", ModelState);
                }

                var data = await _metricService.GetAllMetricGroupsAsync(systemId);
                // The parameters go to the factory rather than the service, so they shape the
                // response, not the query.
                return Ok(_modelFactory.Create(data, systemId, parameters));
            }
            catch (System.Exception ex)
            {
                return ServerError($"Failed to get groups for system '{systemId}'.", ex);
            }
        }

        /// <summary>
        /// Gets information about a Metric Group with the provided name, and the Metrics associated to it 
        /// for the System with the provided identifier.
        /// </summary>
        /// <param name="systemId">The identifier of the System for which to get the Metric Group.</param>
        /// <param name="name">The group name.</param>
        /// <response code="200">If the call is successful and the group exists.</response>
        /// <response code="400">If there are invalid parameters specifying values for metric groups.</response>
        /// <response code="404">If the Metric Group with the provided name does not exist.</response>
        /// <response code="500">If there is a problem with the service.</response>
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "ViewMetrics")]
        [Microsoft.AspNetCore.Mvc.HttpGet("Systems/{systemId:guid}/[controller]/{name}", Name = "Metrics.GetGroupByName")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Shared.Api.ViewModels.Metrics.GroupViewModel), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Core.Api.ViewModels.ErrorViewModel), 404)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Core.Api.ViewModels.ErrorsViewModel), 500)]
        public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.IActionResult> GetByName(string systemId, [Core.Attributes.Sanitize] string name)
        {
            // A missing group reaches 404 by two paths: the service returning null or throwing
            // NotFoundException.
            try
            {
                if (!ModelState.IsValid)
                {
                    return BadRequest("Provided options are not valid.", ModelState);
                }

                // The name has already passed model validation when it reaches the service.
                var data = await _metricService.FindGroupByNameAsync(systemId, name);
                // A null result is treated as not found, with a message naming both the group and
                // the system.
                return data == null ? NotFound($"Group '{name}' for system '{systemId}' was not found.") : Ok(_modelFactory.Create(data, systemId));
            }
            catch (Core.Exceptions.NotFoundException ex)
            {
                // Catches the thrown not-found case, for example an unknown system.
                return NotFound(ex.Message);
            }
            catch (System.Exception ex)
            {
                return ServerError($"Failed to get group '{name}' for system '{systemId}'.", ex);
            }
        }
    }
}
