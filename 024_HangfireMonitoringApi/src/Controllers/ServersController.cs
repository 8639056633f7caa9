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
    /// Defines the <see cref="ServersController"/> type.
    /// </summary>
    [Route("[controller]", Name = "servers")]
    public class ServersController : BaseApiController
    {
        private readonly IMonitoringApi _api;
        private IModelFactory _modelFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServersController"/> class.
        /// </summary>
        /// <param name="api">The api.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <exception cref="ArgumentNullException">api</exception>
        public ServersController(IMonitoringApi api,
            ILoggerFactory loggerFactory)
            : base(loggerFactory)
        {
            // A null api fails at construction rather than on the first request.
            if (api == null)
                throw new ArgumentNullException(nameof(api));
            _api = api;
            Logger = loggerFactory.CreateLogger<ServersController>();
        }
        /// <summary>
        /// Get all servers.
        /// </summary>
        /// <returns></returns>
        /// <response code="200">Returned if the servers were successfully retrieved.</response>
        /// <response code="500">Returned if there was a server error retrieving the servers.</response>
        [HttpGet]
        public IActionResult Get()
        {
            try
            {
                var servers = _api.Servers();
                return Ok(ModelFactory.Create(servers));
            }
            catch (Exception ex)
            {
                return ServerError("Failed to get servers.", ex);
            }
        }

        /// <summary>
        /// Get a specific server by id.
        /// </summary>
        /// <returns></returns>
        /// <response code="200">Returned if the server was successfully retrieved.</response>
        /// <response code="404">Returned if the server is not found.</response>
        /// <response code="500">Returned if there was an server error retrieving the server.</response>
        [HttpGet("{id}", Name = "GetServerById")]
        public IActionResult Get(string id)
        {
            try
            {
                // Servers are matched on Name, which the route calls id. The whole list is read
                // and the first exact, case-sensitive match wins. If two servers share a name,
                // only the first is returned.
                var server = _api.Servers().FirstOrDefault(x => x.Name == id);
                if (server == null)
                    return NotFound($"Server '{id}' was not found.");
                return Ok(ModelFactory.Create(server));
            }
            catch (Exception ex)
            {
                return ServerError($"Failed to get server '{id}'.", ex);
            }
        }

        /// <summary>
        /// Lazy for the same reason as in the other controllers: Url needs the controller context,
        /// which does not exist yet in the constructor.
        /// </summary>
        protected virtual IModelFactory ModelFactory => _modelFactory ?? (_modelFactory = new ModelFactory(Url));

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>The logger.</value>
        protected override ILogger Logger { get; }
    }
}
