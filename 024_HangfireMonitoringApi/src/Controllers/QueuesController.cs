using System;
using System.Linq;
using Hangfire.Monitoring.Api.ViewModels;
using Hangfire.Storage;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Core.Api.Controllers;

namespace Hangfire.Monitoring.Api.Controllers
{
    /// <summary>
    /// Defines the <see cref="QueuesController"/> type.
    /// </summary>
    [Route("[controller]", Name = "queues")]
    public class QueuesController : BaseApiController
    {
        private readonly IMonitoringApi _api;
        private IModelFactory _modelFactory;

        /// <summary>
        /// Reads queue data directly from Hangfire's IMonitoringApi, not through
        /// IMonitoringService. A null api fails here instead of on the first request.
        /// </summary>
        public QueuesController(IMonitoringApi api,
            ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            if (api == null)
                throw new ArgumentNullException(nameof(api));
            _api = api;
            Logger = loggerFactory.CreateLogger<QueuesController>();
        }
        /// <summary>
        /// Get all queues.
        /// </summary>
        /// <returns></returns>
        /// <response code="200">Returned if the queues were successfully retrieved.</response>
        /// <response code="500">Returned if there was a server error retrieving the queues.</response>
        [HttpGet]
        public IActionResult Get()
        {
            try 
            {
                var queues = _api.Queues();
                return Ok(ModelFactory.Create(queues));
            }
            catch(Exception ex)
            {
                return ServerError("Failed to get queues.", ex);
            }
           
        }

        /// <summary>
        /// Get a specific queue by name.
        /// </summary>
        /// <returns></returns>
        /// <response code="200">Returned if the queue was successfully retrieved.</response>
        /// <response code="404">Returned if the queue is not found.</response>
        /// <response code="500">Returned if there was an server error retrieving the queue.</response>
        [HttpGet("{name}", Name = "GetQueueByName")]
        public IActionResult Get(string name)
        {
            try
            {
                // There is no single-queue lookup, so every queue is fetched and then filtered. ==
                // is an exact, case-sensitive comparison, so 'Default' does not find 'default'.
                var queue = _api.Queues().FirstOrDefault(x => x.Name == name);  
                if (queue == null)
                    return NotFound($"Queue '{name}' was not found.");  
                return Ok(ModelFactory.Create(queue));
            }
            catch(Exception ex)
            {
                return ServerError($"Failed to get queue '{name}'.", ex);
            }
        }

        /// <summary>
        /// Created lazily because Url depends on the controller context, which is not yet set while
        /// the constructor runs. After that the same instance is reused by this controller.
        /// </summary>
        protected virtual IModelFactory ModelFactory => _modelFactory ?? (_modelFactory = new ModelFactory(Url));

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>The logger.</value>
        protected override ILogger Logger { get; }
    }
}
