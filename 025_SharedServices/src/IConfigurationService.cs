/*
 * Declares the configuration operations of the shared API. Unlike IAnalyticService, the reads here
 * return plain models, and only the writes, refreshes and synchronisation return Result. Both
 * interval-size jobs call GetAllDataSourceModulePointSizesAsync with refreshCache set to true.
 */
using Core;
using Shared.Models;
using Shared.Models.Status;

namespace Shared.Services;

/// <summary>
/// Data sources, interval sizes, licence and back-end services, as the shared API offers them.
/// </summary>
public interface IConfigurationService
{
    Task<DataSourceList> GetAllDataSourcesAsync();
    Task<DataSource> FindDataSourceByNameAsync(string name);
    Task<DataSourceStatuses> GetDataSourceStatusAsync(string name);
    Task<LicenseStatus> GetLicenseStatusAsync();
    Task<Result> SaveLicenseKeyAsync(string licenseKey);
    Task<Result> RefreshDataSourceAsync(string name);
    Task<Result> RefreshAllDataSourcesAsync();
    Task<PointSize> FindDataSourceModulePointSizeAsync(long? intervalSize);
    /// <summary>
    /// Defaults to false. Both interval-size jobs pass true and log how many items the returned
    /// list holds.
    /// </summary>
    Task<IList<PointSize>> GetAllDataSourceModulePointSizesAsync(bool refreshCache = false);
    Task<IList<ServiceOverview>> GetAllServicesAsync();
    Task<Service> FindServiceByNameAsync(string name);
    Task<Result> SynchronizeAnalyticServiceAsync();
    Task<Result> SaveJobRuntimeAsync(string jobName, DateTimeOffset runTime);
}
