using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Hal;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Core.Api.Controllers;
using Core.Api.ViewModels;
using Core.Attributes;
using Core.Exceptions;
using Core.Extensions;
using Shared.Api.Controllers.Query;
using Shared.Api.ViewModels;
using Shared.Api.ViewModels.Configuration;
using Shared.Services;

namespace Shared.Api.Controllers
{
    /// <summary>
    /// Exposes endpoints to view and refresh configured data sources.
    /// </summary>
    [Authorize(Policy = "Api Policy")]
    [Route("[controller]")]
    [Produces("application/hal+json", "application/json")]
    [Consumes("application/json")]
    public class DataSourcesController : BaseApiController
    {
        private readonly IConfigurationService _configurationService;
        private readonly IModelFactory _modelFactory;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DataSourcesController" />
        /// class.
        /// </summary>
        /// <param name="configurationService">
        /// A service that handles configuration for the Manta system.
        /// </param>
        /// <param name="modelFactory">
        /// An instance of an <see cref="IModelFactory" />.
        /// </param>
        /// <param name="loggerFactory">
        /// An instance of an <see cref="ILoggerFactory" />.
        /// </param>
        public DataSourcesController(IConfigurationService configurationService, IModelFactory modelFactory, ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            _configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
            _modelFactory = modelFactory ?? throw new ArgumentNullException(nameof(modelFactory));
            // loggerFactory is not null-checked here; the logger category is this controller type.
            Logger = loggerFactory.CreateLogger<DataSourcesController>();
        }

        #region Protected Properties

        /// <inheritdoc />
        protected override ILogger Logger { get; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Splits on commas and drops empty entries without trimming. Null or empty input gives an
        /// empty list. Example: "status,,links" gives ["status", "links"], but "links, status"
        /// gives ["links", " status"], and " status" does not match "status".
        /// </summary>
        private IList<String> ParseInclude(String include)
        {
            IList<String> result = new List<String>();
            if (!String.IsNullOrEmpty(include))
            {
                result = include.Split(new[] {","}, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            return result;
        }
        #endregion

        #region Exposed HTTP Endpoints

        /// <summary>
        /// <para>
        /// This endpoint returns information about all the configured data sources in a Manta cluster.
        /// </para>
        /// </summary>
        /// <param name="parameters">
        /// An instance of a <see cref="DataSourceParameters" /> 
        /// that contains the querying parameters.
        /// </param>
        /// <returns>
        /// Returns an instance of an <see cref="IActionResult" />.
        /// </returns>
        /// <response code="200">
        /// OK. Requested resource returned successfully.
        /// </response>
        /// <response code="400">
        /// BadRequest. Indicates invalid parameters were given.
        /// </response>
        /// <response code="500">
        /// InternalServerError. Indicates a server error.
        /// </response>
        [Authorize(Policy = "ViewDataSource")]
        [HttpGet(Name = "Shared.GetDataSources")]
        [ProducesResponseType(typeof(DataSourceListViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Get(DataSourceParameters parameters)
        {
            IActionResult result;

            try
            {
                // Verify valid options.
                if (ModelState.IsValid)
                {
                    IList<String> includes = ParseInclude(parameters.Include);

                    // Get data sets based on options given.
                    var dataSources = await _configurationService.GetAllDataSourcesAsync();

                    // Process post-request options.
                    if (!includes.Any(x => x.Equals("status", StringComparison.OrdinalIgnoreCase)))
                    {
                        // Don't show status if not specified in query parameter...
                        foreach (var dataSource in dataSources)
                        {
                            // Clearing the property is what removes status from the response. The
                            // factory receives these modified objects.
                            dataSource.Status = null;
                        }
                    }

                    result = Ok(_modelFactory.Create(dataSources, parameters));
                }
                else
                {
                    // Invalid query parameters return 400 before the configuration service is
                    // called.
                    result = BadRequest("Provided options are not valid.", ModelState);
                }
            }
            catch (Exception e)
            {
                // Every failure, including one from the model factory, becomes a 500. This
                // endpoint has no not-found case.
                result = ServerError("Failed to get data sources.", e);
            }

            return result;
        }

        /// <summary>
        /// <para>
        /// This endpoint returns information about a specific, configured data source in a Manta cluster.
        /// </para>
        /// </summary>
        /// <param name="name">
        /// A <c>string</c> that contains the name of the configured data source.
        /// </param>
        /// <param name="parameters">
        /// An instance of a <see cref="DataSourceParameters" /> 
        /// that contains the querying parameters.
        /// </param>
        /// <returns>
        /// Returns an instance of an <see cref="IActionResult" />.
        /// </returns>
        /// <response code="200">
        /// OK. Requested resource returned successfully.
        /// </response>
        /// <response code="400">
        /// BadRequest. Indicates invalid parameters were given.
        /// </response>
        /// <response code="404">
        /// NotFound. Indicates the requested resource was not found.
        /// </response>
        /// <response code="500">
        /// InternalServerError. Indicates a server error.
        /// </response>
        [Authorize(Policy = "ViewDataSource")]
        [HttpGet]
        [Route("{name}", Name = "Shared.GetDataSourceByName")]
        [ProducesResponseType(typeof(DataSourceViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(InvalidInputViewModel), 400)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetByName([Sanitize] String name, DataSourceParameters parameters)
        {
            IActionResult result;

            try
            {
                // Verify valid options.
                if (ModelState.IsValid)
                {
                    // Get data set based on option given.
                    var dataSource = await _configurationService.FindDataSourceByNameAsync(name);
                    // This lookup reports a missing data source as null. GetStatus and Refresh
                    // receive a NotFoundException or a failed result instead.
                    if (dataSource is null)
                    {
                        // Not found...
                        result = NotFound($"Data source '{name}' was not found.");
                    }
                    else
                    {
                        // Process post-request options...
                        if (!ParseInclude(parameters.Include).Any(x => x.Equals("status", StringComparison.OrdinalIgnoreCase)))
                        {
                            // Don't show status if not specified in query parameter...
                            dataSource.Status = null;
                        }

                        result = Ok(_modelFactory.Create(dataSource, parameters));
                    }
                }
                else
                {
                    result = BadRequest("Provided options are not valid.", ModelState);
                }
            }
            catch (Exception e)
            {
                result = ServerError($"Failed to get data source '{name}'.", e);
            }

            return result;
        }

        /// <summary>
        /// <para>
        /// This endpoint returns the status of a specific, configured data source.
        /// </para>
        /// </summary>
        /// <param name="name">
        /// A <c>string</c> that contains the name of the configured data source.
        /// </param>
        /// <returns>
        /// Returns an instance of an <see cref="IActionResult" />.
        /// </returns>
        [Authorize(Policy = "ViewDataSource")]
        [HttpGet]
        [Route("{name}/Status", Name = "Shared.GetDataSourceStatus")]
        [ProducesResponseType(typeof(DataSourceStatusViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> GetStatus([Sanitize] String name)
        {
            IActionResult result;

            try
            {
                // Verify valid options.
                if (ModelState.IsValid)
                {
                    // Get data set based on option given.
                    var dataSourceStatus = await _configurationService.GetDataSourceStatusAsync(name);

                    // The name is passed so that the status view model can identify its data
                    // source.
                    result = Ok(_modelFactory.Create(dataSourceStatus, name));
                }
                else
                {
                    result = BadRequest("Provided options are not valid.", ModelState);
                }
            }
            catch (NotFoundException e)
            {
                // The NotFoundException catch must stay above the general one; C# rejects a
                // derived catch placed after its base. Its message goes to the client.
                result = NotFound(e.Message);
            }
            catch (Exception e)
            {
                result = ServerError($"Failed to get data source '{name}' status.", e);
            }

            return result;
        }

        /// <summary>
        /// <para>
        /// This endpoint refreshes all configured data sources and returns them with their status.
        /// </para>
        /// </summary>
        /// <returns>
        /// Returns an instance of an <see cref="IActionResult" />.
        /// </returns>
        [Authorize(Policy = "EditDataSource")]
        [HttpPost]
        [Route("Refresh", Name = "Shared.RefreshAllDataSources")]
        [ProducesResponseType(typeof(DataSourceListViewModel), 200)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Refresh()
        {
            IActionResult result;

            try
            {
                // A refresh that reports failure gives 400, while a thrown exception gives 500.
                var refresh = await _configurationService.RefreshAllDataSourcesAsync();
                if (refresh.Succeeded)
                {
                    // The list is read again after the refresh so the response reflects it.
                    var dataSources = await _configurationService.GetAllDataSourcesAsync();

                    // Include is set to "status" for the factory only. Status is not cleared here,
                    // so every data source keeps it.
                    result = Ok(_modelFactory.Create(dataSources, new DataSourceParameters() { Include = "status" }));
                }
                else
                {
                    result = BadRequest("Could not refresh all data sources.", refresh.Exception());
                }
            }
            catch (Exception e)
            {
                result = ServerError("Failed to refresh all data sources.", e);
            }

            return result;
        }

        /// <summary>
        /// <para>
        /// This endpoint refreshes a specific, configured data source and returns its status.
        /// </para>
        /// </summary>
        /// <param name="name">
        /// A <c>string</c> that contains the name of the configured data source.
        /// </param>
        /// <returns>
        /// Returns an instance of an <see cref="IActionResult" />.
        /// </returns>
        [Authorize(Policy = "EditDataSource")]
        [HttpPost]
        [Route("{name}/Refresh", Name = "Shared.RefreshDataSource")]
        [ProducesResponseType(typeof(DataSourceStatusViewModel), 200)]
        [ProducesResponseType(typeof(ErrorViewModel), 404)]
        [ProducesResponseType(typeof(ErrorsViewModel), 500)]
        public async Task<IActionResult> Refresh([Sanitize] String name)
        {
            IActionResult result;
            
            try
            {
                // Verify valid options.
                if (ModelState.IsValid)
                {
                    var refreshResults = await _configurationService.RefreshDataSourceAsync(name);
                    if (refreshResults.Succeeded)
                    {
                        // The status is read only after a successful refresh. A NotFoundException
                        // here has no separate catch and becomes a 500.
                        var dataSourceStatus = await _configurationService.GetDataSourceStatusAsync(name);

                        result = Ok(_modelFactory.Create(dataSourceStatus, name));
                    }
                    else
                    {
                        // A not-found failure becomes 404 with its message. Any other failure
                        // becomes 400 with the refresh exception.
                        if (refreshResults.IsNotFoundFailure())
                        {
                            result = NotFound(refreshResults.Exception().Message);
                        }
                        else
                        {
                            result = BadRequest($"Could not refresh data source '{name}'.", refreshResults.Exception());
                        }
                    }
                }
                else
                {
                    result = BadRequest("Provided options are not valid.", ModelState);
                }
            }
            catch (Exception e)
            {
                result = ServerError($"Failed to refresh data source '{name}'.", e);
            }

            return result;
        }

        #endregion
    }
}
