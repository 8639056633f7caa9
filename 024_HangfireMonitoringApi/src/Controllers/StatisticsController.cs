using System;
using Hangfire.Monitoring.Api.ViewModels;
using Hangfire.Storage;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Core.Api.Controllers;

namespace Hangfire.Monitoring.Api.Controllers
{
    /// <summary>
    /// Defines the <see cref="StatisticsController"/> type.
    /// </summary>
    [Route("[controller]", Name = "statistics")]
    public class StatisticsController : BaseApiController
    {
        private readonly IMonitoringApi _api;
        private IModelFactory _modelFactory;

        public StatisticsController(IMonitoringApi api,
            ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            if (api == null)
                throw new ArgumentNullException(nameof(api));
            _api = api;
            Logger = loggerFactory.CreateLogger<StatisticsController>();
        }

        /// <summary>
        /// Gets the data for the menu.
        /// </summary>
        /// <returns></returns>
        /// <response code="200">Returned if the statistics are successfully retrieved</response>
        /// <response code="500">Returned if there was a server error retrieving the statistics</response>
        [HttpGet]
        public IActionResult Get()
        {
            try
            {
                var stats = _api.GetStatistics();
                return Ok(ModelFactory.Create(stats));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get statistics.", ex);
            }
        }

        /// <summary>
        /// Lazy because Url needs the controller context, which is not set during construction.
        /// </summary>
        protected virtual IModelFactory ModelFactory => _modelFactory ?? (_modelFactory = new ModelFactory(Url));

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>The logger.</value>
        protected override ILogger Logger { get; }
    }
}
