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
    public class HighResolutionCalendarController : Core.Api.Controllers.BaseApiController
    {
        private readonly Metrics.Api.ViewModels.IModelFactory _modelFactory;
        private readonly Metrics.Services.IMetricService _service;

        /// <summary>
        /// Initializes a new instance of the <see cref="HighResolutionCalendarController"/> class.
        /// </summary>
        /// <param name="service">The service abstraction.</param>
        /// <param name="modelFactory">The model factory for creating HAL resources.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        public HighResolutionCalendarController(Metrics.Services.IMetricService service, Metrics.Api.ViewModels.IModelFactory modelFactory, Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            // Null dependencies fail when the controller is built rather than on the first
            // request.
            _service = service ?? throw new System.ArgumentNullException(nameof(service));
            _modelFactory = modelFactory ?? throw new System.ArgumentNullException(nameof(modelFactory));

            // Overrides the base Logger so entries carry this controller's category.
            Logger = loggerFactory.CreateLogger<HighResolutionCalendarController>();
        }

        /// <inheritdoc />
        protected override Microsoft.Extensions.Logging.ILogger Logger { get; }

        /// <summary>
        /// Gets System High Resolution Calendar.
        /// </summary>
        /// <param name="id">The identifier of a System for which to get availability.</param>
        /// <response code="200">If the call is successful and System data is available.</response>
        /// <response code="400">If the parameters for customization of the response are not valid.</response>
        /// <response code="404">If the System with the provided identifier does not exist.</response>
        /// <response code="500">If there is a problem with the service.</response>
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "ViewMetrics")]
        [Microsoft.AspNetCore.Mvc.HttpGet("Systems/{id:guid}/[controller]", Name = "Metrics.GetSystemHighResolutionCalendar")]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Hal.ResourceCollection<Metrics.Api.ViewModels.Metrics.MetricGroupDataAvailabilityViewModel>), 200)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Core.Api.ViewModels.ErrorViewModel), 404)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Core.Api.ViewModels.InvalidInputViewModel), 400)]
        [Microsoft.AspNetCore.Mvc.ProducesResponseType(typeof(Core.Api.ViewModels.ErrorsViewModel), 500)]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Catch all exceptions in the pipeline")]
        public async System.Threading.Tasks.Task<Microsoft.AspNetCore.Mvc.IActionResult> Get(string id)
        {
            // Catch order matters: both specific exceptions must precede System.Exception, or the
            // compiler rejects them.
            try
            {
                // The service may throw NotFoundException or NotSupportedException, and each maps
                // to its own status code.
                var sheet = await _service.GetHighResolutionCalendarForSystemAsync(id);
                return Ok(_modelFactory.Create(sheet, id));
            }
            catch (Core.Exceptions.NotFoundException ex)
            {
                return NotFound(ex.Message);
            }
            catch (System.NotSupportedException ex)
            {
                // NotSupportedException is treated as a client error. Its message is returned as
                // the 400 body.
                return BadRequest(ex.Message);
            }
            catch (System.Exception ex)
            {
                // Remaining failures become a 500 naming the system.
                return ServerError($"Failed to get high resolution calendar for system '{id}'.", ex);
            }
        }
    }
}
