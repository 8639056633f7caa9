using Core;
using Core.Exceptions;
using Core.Extensions;
using Microsoft.Extensions.Logging;
using Shared.Models;
using Shared.Models.Status;
using Shared.Services.Cache;
using Shared.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Shared.Services
{
    /// <summary>
    /// A service for getting configuration information.
    /// </summary>
    public class ConfigurationService : IConfigurationService
    {
        private readonly IAnalyticService _analyticService;
        private readonly ISettingsStore _settingsStore;
        private readonly IIntervalSizeCache _cache;
        private readonly ILogger<ConfigurationService> _logger;

        /// <summary>
        /// Gets a list of all available services.
        /// </summary>
        protected IDictionary<string, Func<Task<Service>>> Services { get; }

        /// <summary>
        /// Creates a new instance of the <see cref="ConfigurationService"/> class.
        /// </summary>
        /// <param name="analyticService">
        /// A <see cref="IAnalyticService"/> object which represents Automated Analytics.
        /// </param>
        /// <param name="settingsStore">
        /// A <see cref="ISettingsStore"/> object.
        /// </param>
        /// <param name="cache">
        /// A <see cref="IIntervalSizeCache"/> object.
        /// </param>
        /// <param name="loggerFactory">
        /// A <see cref="ILoggerFactory"/> object used to create loggers.
        /// </param>
        public ConfigurationService(IAnalyticService analyticService, ISettingsStore settingsStore, IIntervalSizeCache cache, ILoggerFactory loggerFactory)
        {
            _analyticService = analyticService ?? throw new ArgumentNullException(nameof(analyticService));
            _settingsStore = settingsStore ?? throw new ArgumentNullException(nameof(settingsStore));
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
            // The null-conditional makes a null factory fall through to ArgumentNullException
            // instead of a NullReferenceException.
            _logger = loggerFactory?.CreateLogger<ConfigurationService>() ?? throw new ArgumentNullException(nameof(loggerFactory));

            // Create dictionary of all services.
            Services = new Dictionary<string, Func<Task<Service>>>(StringComparer.OrdinalIgnoreCase)
            {
                { "Analytic", GetAnalyticService }
            };
        }

        /// <summary>
        /// Gets information about all available data sources.
        /// </summary>
        /// <returns>
        /// A <see cref="Task{DataSourceList}"/> which represents the asynchronous operation.
        /// If successful, the result property will contain a <see cref="DataSourceList"/> object, containing basic 
        /// statuses of all available data sources.
        /// </returns>
        public async Task<DataSourceList> GetAllDataSourcesAsync()
        {
            _logger.LogTrace("Getting all data sources.");

            // Get data source status from Automated Analytics.
            var statusResult = await _analyticService.GetDataSourceStatusesAsync();
            if (!statusResult.Succeeded)
            {
                _logger.LogError("Unable to get statuses for data sources.");
                throw statusResult.Exception();
            }

            // Convert to data sources.
            var datasources = statusResult.Value.Select(d => CreateDataSource(d.Key, d.Value)).ToList();

            // Search all statuses to find analytic server with 'IsPrimary'.
            var primary = statusResult.Value.Values.SelectMany(x => x).FirstOrDefault(x => x.IsPrimary);

            return new DataSourceList(datasources)
            {
                AdminUri = primary?.AdminUrl,
                DashboardsUri = primary?.DashboardsUrl
            };
        }

        /// <summary>
        /// Gets a data source with specified name.
        /// </summary>
        /// <param name="name">
        /// Name of the data source to find.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// If successful, the result property will contain a <see cref="DataSource"/> object, with all
        /// requested properties. If a data source with the specified name was not found, the result will
        /// be <c>null</c>.
        /// </returns>
        public async Task<DataSource> FindDataSourceByNameAsync(string name)
        {
            // The trace runs before validation, so a null name is logged as an empty string in the
            // message.
            _logger.LogTrace("Finding data source '" + name + "'.");

            // Validate.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Get data sources status.
            var statusResult = await _analyticService.GetDataSourceStatusesAsync(name);
            if (!statusResult.Succeeded)
            {
                _logger.LogError("Unable to get statuses for data sources.");
                throw statusResult.Exception();
            }

            // Create data source if found.
            if (statusResult.Value.TryGetValue(name, out var statuses))
            {
                return CreateDataSource(name, statuses);
            }

            // An unknown name gives null here, while GetDataSourceStatusAsync throws
            // NotFoundException for the same case. Callers rely on that difference.
            return null;
        }

        /// <summary>
        /// The statuses list must not be empty, because First() throws InvalidOperationException on
        /// an empty sequence. Module and ObjectsCount come only from the first host entry. Other
        /// hosts' values for these are not compared.
        /// </summary>
        private DataSource CreateDataSource(string name, IList<AnalyticHostDataSourceStatus> statuses)
        {
            return new DataSource
            {
                Name = name,
                Module = statuses.First().DataSource.Module,
                ObjectsCount = statuses.First().DataSource.ObjectsCount,
                Status = GetDataSourceStatus(statuses),
                HostStatuses = statuses.Select(x => new DataSourceHostStatus
                {
                    Host = x.Host,
                    AdminUrl = x.AdminUrl,
                    DashboardsUrl = x.DashboardsUrl,
                    IsPrimary = x.IsPrimary,
                    Status = x.DataSource.Status
                }).ToList()
            };
        }

        /// <summary>
        /// Gets status for a data source with specified name.
        /// </summary>
        /// <param name="name">
        /// Name of the data source.
        /// </param>
        /// <returns>
        /// A <see cref="Task{DataSourceStatuses}"/> which represents the asynchronous operation.
        /// If successful, the result property will contain a <see cref="DataSourceStatuses"/> object.
        /// </returns>
        public async Task<DataSourceStatuses> GetDataSourceStatusAsync(string name)
        {
            _logger.LogTrace("Getting status for data source '" + name + "'.");

            // Validate.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Get data sources status.
            var statusResult = await _analyticService.GetDataSourceStatusesAsync(name);
            if (!statusResult.Succeeded)
            {
                _logger.LogError("Failed to get data source '" + name + "' status from Automated Analytics.", statusResult.Exception());
                throw statusResult.Exception();
            }

            // Get the specific data source.
            if (statusResult.Value.TryGetValue(name, out var statuses))
            {
                return new DataSourceStatuses
                {
                    Status = GetDataSourceStatus(statuses),
                    HostStatuses = statuses.Select(x => new DataSourceHostStatus
                    {
                        Host = x.Host,
                        AdminUrl = x.AdminUrl,
                        DashboardsUrl = x.DashboardsUrl,
                        IsPrimary = x.IsPrimary,
                        Status = x.DataSource.Status
                    }).ToList()
                };
            }

            // Data source was not found.
            throw new NotFoundException($"Data source '{name}' was not found.");
        }

        /// <summary>
        /// Gets status for a license.
        /// </summary>
        /// <returns>
        /// A <see cref="Task{LicenseStatus}"/> which represents the asynchronous operation.
        /// If successful, the result property will contain the requested <see cref="LicenseStatus"/> object.
        /// </returns>
        public async Task<LicenseStatus> GetLicenseStatusAsync()
        {
            _logger.LogTrace("Getting license status.");

            // Get license status from Automated Analytics.
            var statusResult = await _analyticService.GetLicenseStatusAsync();
            if (!statusResult.Succeeded)
            {
                _logger.LogError("Failed to get license status from Automated Analytics.", statusResult.Exception());
                throw statusResult.Exception();
            }

            return statusResult.Value;
        }

        /// <summary>
        /// Saves license key.
        /// </summary>
        /// <param name="licenseKey">
        /// A license key to save.
        /// </param>
        /// <returns>
        /// A <see cref="Task{Result}"/> which represents the asynchronous operation.
        /// If successful, the operation will be considered successful.
        /// </returns>
        public Task<Result> SaveLicenseKeyAsync(string licenseKey)
        {
            _logger.LogTrace("Saving license key.");

            // Validate.
            if (string.IsNullOrEmpty(licenseKey))
            {
                throw new ArgumentNullException(nameof(licenseKey));
            }

            return _analyticService.SaveLicenseKeyAsync(licenseKey);
        }

        /// <summary>
        /// Refreshes a data source with specified name.
        /// </summary>
        /// <param name="name">
        /// Name of the data source to refresh.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// If successful, the operation will be considered successful.
        /// </returns>
        public Task<Result> RefreshDataSourceAsync(string name)
        {
            _logger.LogTrace("Refreshing data source '" + name + "'.");

            // Validate.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            return _analyticService.RefreshDataSourceAsync(name);
        }

        /// <summary>
        /// Refreshes all data sources.
        /// </summary>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// If successful, the operation will be considered successful.
        /// </returns>
        public Task<Result> RefreshAllDataSourcesAsync()
        {
            _logger.LogTrace("Refreshing all data sources.");

            return _analyticService.RefreshAllDataSourcesAsync();
        }

        /// <summary>
        /// Folds per-host statuses into one. Connected requires every host to be Connected.
        /// Otherwise precedence is Error, then Initializing, then Refreshing, then Blackout, then
        /// Inactive, so reordering these checks changes the result. For example, {Connected,
        /// Refreshing} gives Refreshing, {Connected, Error, Initializing} gives Error, and
        /// {Connected, Inactive} gives Inactive.
        /// </summary>
        private DataSourceStatus GetDataSourceStatus(IList<AnalyticHostDataSourceStatus> statuses)
        {
            // If all statuses are 'Connected', final status is also 'Connected'.
            if (statuses.All(x => x.DataSource.Status == DataSourceStatus.Connected))
            {
                return DataSourceStatus.Connected;
            }

            // If any of the statuses is 'Error', final status is also 'Error'.
            if (statuses.Any(x => x.DataSource.Status == DataSourceStatus.Error))
            {
                return DataSourceStatus.Error;
            }

            // If any of the statuses is 'Initializing', final status is also 'Initializing'.
            if (statuses.Any(x => x.DataSource.Status == DataSourceStatus.Initializing))
            {
                return DataSourceStatus.Initializing;
            }

            // If any of the statuses is 'Refreshing', final status is also 'Refreshing'.
            if (statuses.Any(x => x.DataSource.Status == DataSourceStatus.Refreshing))
            {
                return DataSourceStatus.Refreshing;
            }

            // If any of the statuses is 'Blackout', final status is also 'Blackout'.
            if (statuses.Any(x => x.DataSource.Status == DataSourceStatus.Blackout))
            {
                return DataSourceStatus.Blackout;
            }

            // Otherwise the final status is 'Inactive'.
            return DataSourceStatus.Inactive;
        }

        /// <summary>
        /// Reads point sizes from the back end, reduces them to one entry per name and fills the
        /// cache. It returns the same reduced list that was given to the cache.
        /// </summary>
        private async Task<IList<PointSize>> PopulateCacheAsync()
        {
            var pointSize = await _analyticService.GetDataSourceModulePointSizesAsync();
            if (pointSize.Succeeded)
            {
                // Reduce to unique set.
                var unique = new List<PointSize>();
                foreach (var group in pointSize.Value.GroupBy(x => x.Name))
                {
                    // Only add where all items are equal.
                    var isEqual = true;
                    var first = group.First();
                    // A name whose entries disagree on Interval or Value is dropped entirely
                    // rather than resolved to one entry. For example, two entries for the same
                    // name with Interval 300 and 600 add nothing to the cache, and a warning is
                    // logged instead.
                    if (group.Skip(1).Any(x => x.Interval != first.Interval || x.Value != first.Value))
                    {
                        isEqual = false;
                        _logger.LogWarning("Disagreement in point size definitions for '" + group.Key + "', removing.");
                    }

                    if (isEqual)
                    {
                        if (group.Count() > 1)
                        {
                            _logger.LogInformation("Duplicates point size definitions found for '" + group.Key + "', collapsing.");
                        }

                        // Every entry in this group is equal here, so keeping the first collapses
                        // exact duplicates. For example, three identical entries for one name
                        // become one cache entry.
                        unique.Add(group.First());
                    }
                }

                // This runs only on success. When the back end call fails, the method throws
                // before this point and the cache keeps whatever it held before.
                _cache.Populate(unique);
                _logger.LogInformation($"Interval size cache populated with '{unique.Count}' entries.");
                return unique;
            }

            _logger.LogError("Failed to get active data source module point sizes from Automated Analytics.", pointSize.Exception());
            throw pointSize.Exception();
        }

        /// <summary>
        /// Gets active module point size (interval size) with specified value.
        /// </summary>
        /// <param name="intervalSize">
        /// Interval size to find.
        /// </param>
        /// <returns>
        /// A <see cref="Task{PointSize}"/> which represents the asynchronous operation.
        /// If successful, the result property will contain a <see cref="PointSize"/> object, otherwise <c>null</c>.
        /// </returns>
        public async Task<PointSize> FindDataSourceModulePointSizeAsync(long? intervalSize)
        {
            _logger.LogTrace($"Getting point size '{intervalSize}'.");

            // Make sure cache is populated.
            if (_cache.IsEmpty)
            {
                await PopulateCacheAsync();
            }

            // Search cache.
            return _cache.TryGetValue(intervalSize, out var pointSize) ? pointSize : null;
        }

        /// <summary>
        /// Gets all active module point sizes (interval size).
        /// </summary>
        /// <param name="refreshCache">
        /// Refresh the cache with latest data source pointsize values.
        /// </param>
        /// <returns>
        /// A <see cref="Task{IList{PointSize}}"/> which represents the asynchronous operation.
        /// If successful, the result property will contain a <see cref="IList{PointSize}"/> object with all
        /// point sizes from active data sources.
        /// </returns>
        public async Task<IList<PointSize>> GetAllDataSourceModulePointSizesAsync(bool refreshCache = false)
        {
            _logger.LogTrace("Getting all active data source module point sizes.");

            // If cache is empty or refresh is explicitly requested, refresh data.
            if (refreshCache || _cache.IsEmpty)
            {
                return await PopulateCacheAsync();
            }

            // Otherwise return from the cache.
            return _cache.GetAllPointSizes();
        }

        /// <summary>
        /// Gets all available sevices.
        /// </summary>
        /// <returns>
        /// A <see cref="Task{IList{Service}}"/> which represents the asynchronous operation.
        /// If successful, the result property will contain a <see cref="IList{Service}"/> with services.
        /// </returns>
        public Task<IList<ServiceOverview>> GetAllServicesAsync()
        {
            _logger.LogTrace("Getting all services.");

            // The list is built from Services, which is fixed in the constructor, so this never
            // calls the back end and always completes synchronously.
            return Task.FromResult<IList<ServiceOverview>>(
                Services.Keys.Select(x => new ServiceOverview { Name = x }).ToList());
        }

        /// <summary>
        /// Gets a service with specified name.
        /// </summary>
        /// <param name="name">
        /// Name of the service to find.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// If successful, the result property will contain a <see cref="Service"/> object, with all
        /// requested properties. If a service with the specified name was not found, the result will
        /// be <c>null</c>.
        /// </returns>
        public Task<Service> FindServiceByNameAsync(string name)
        {
            _logger.LogTrace("Getting service '" + name + "'.");

            // Validate.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (Services.TryGetValue(name, out var service))
            {
                // The delegate's task is returned without awaiting. A back end failure inside
                // GetAnalyticService therefore surfaces when the caller awaits, not during this
                // call.
                return service();
            }

            // Service was not found.
            _logger.LogDebug("Service '" + name + "' was not found.");
            // An unknown service name yields a completed task with a null result instead of an
            // exception.
            return Task.FromResult<Service>(null);
        }

        /// <summary>
        /// Synchronizes MideNo Manager with Automated Analytics.
        /// </summary>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// If successful, the operation will be considered successful.
        /// </returns>
        public Task<Result> SynchronizeAnalyticServiceAsync()
        {
            _logger.LogDebug("Synchronizing Automated Analytics.");

            return _analyticService.SynchronizeAsync();
        }

        private async Task<Service> GetAnalyticService()
        {
            // Get synchronization status from Automated Analytics.
            _logger.LogDebug("Getting Automated Analytics status.");
            var statusResult = await _analyticService.GetSynchronizationStatusAsync();
            if (!statusResult.Succeeded)
            {
                _logger.LogError("Failed to get synchronization status from Automated Analytics.", statusResult.Exception());
                throw statusResult.Exception();
            }

            // The name here matches the key registered in Services, so the name a caller looks up
            // is the name reported back.
            return new Models.AnalyticService
            {
                Name = "Analytic",
                SynchronizationStatus = statusResult.Value
            };
        }

        /// <summary>
        /// Saves job last run time.
        /// </summary>
        /// <param name="jobName">
        /// Name of job to find.
        /// </param>
        /// <param name="runTime">
        /// Latest job runtime.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> which represents the asynchronous operation.
        /// If successful, the operation will be considered successful.
        /// </returns>
        public Task<Result> SaveJobRuntimeAsync(string jobName, DateTimeOffset runTime)
        {
            // The runtime is logged using the current culture's format from ToString().
            _logger.LogTrace($"Saving job '{jobName}' latest runtime to {runTime.ToString()}.");

            // Validate.
            if (string.IsNullOrEmpty(jobName))
            {
                throw new ArgumentNullException(nameof(jobName));
            }

            // Save runtime.
            return _settingsStore.SaveJobRuntimeAsync(jobName, runTime);
        }
    }
}
