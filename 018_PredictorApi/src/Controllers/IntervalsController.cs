/*
 * Serves a read-only GET endpoint that fetches every data-source module point size from the
 * configuration service and returns them in the shape built by the model factory. Callers must
 * satisfy both the class-level policy and the action's view policy. Any exception from the service
 * or the factory becomes the base controller's server-error response.
 */
using System;
using System.Threading.Tasks;
using Hal;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Predictor.Api.ViewModels;
using Shared.Services;

namespace Predictor.Api.Controllers
{
    [Authorize(Policy = "Plans Api Policy")]
    [Route("[controller]")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class IntervalsController : BaseApiController
    {
        private readonly IConfigurationService _service;
        private readonly IModelFactory _modelFactory;

        /// <summary>
        /// Both dependencies are checked up front, so a null one fails when the controller is
        /// constructed rather than during a request. The logger is typed to this controller and
        /// backs the Logger override.
        /// </summary>
        public IntervalsController(IConfigurationService service, IModelFactory modelFactory, ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            Logger = loggerFactory.CreateLogger<IntervalsController>();
        }

        [Authorize(Policy = "ViewPlans")]
        [HttpGet(Name = "Predictor.GetIntervals")]
        [ProducesResponseType(typeof(ResourceCollection<PointSizeViewModel>), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get()
        {
            try
            {
                var intervals = await _service.GetAllDataSourceModulePointSizesAsync(false).ConfigureAwait(false);
                return Ok(_modelFactory.Create(intervals));
            }
            catch (Exception ex)
            {
                // Catching every exception here returns the base controller's error response with
                // this message instead of letting the exception escape the action.
                return ServerError("Failed to get intervals.", ex);
            }
        }

        protected override ILogger Logger { get; }
    }
}
