/*
 * Declares the shared services' asynchronous calls into the analytic engine. Each call answers
 * with a Result or Result<T>, so a caller checks success before reading Value. GetSystemsJob does
 * this with ThrowOnFailure before it stores the systems. Queries bounded in time take an
 * IInterval.
 */
using Core;
using Shared.Models;
using Shared.Models.Status;
using Shared.Services.Constraints;
using Shared.Services.Responses;

namespace Shared.Services;

/// <summary>
/// The analytic engine's answers for the shared services.
/// </summary>
public interface IAnalyticService
{
    Task<Result<IList<Models.System>>> GetSystemsAsync();
    /// <summary>
    /// The params array lets a caller pass no name, one name or several names, and its entries may
    /// be null. The answer lists each host's status under a string key.
    /// </summary>
    Task<Result<IDictionary<string, IList<AnalyticHostDataSourceStatus>>>> GetDataSourceStatusesAsync(params string?[] dataSources);
    Task<Result<IList<AnalyticHostStatus>>> GetAnalyticHostStatusesAsync();
    Task<Result<IList<string>>> GetVirtualMachineHostNamesAsync(string virtualMachineName, IInterval interval);
    Task<Result<IList<string>>> GetVirtualMachineNamesAsync(string hostMachineName, IInterval interval);
    Task<Result<IList<WorkloadSet>>> GetSystemWorkloadSetsAsync(string systemName, IInterval interval);
    Task<Result<IList<SystemGroupResult>>> GetSystemGroupsAsync(string? parentGroupName);
    Task<Result<LicenseStatus>> GetLicenseStatusAsync();
    Task<Result> SaveLicenseKeyAsync(string licenseKey);
    Task<Result> RefreshDataSourceAsync(string? name);
    Task<Result> RefreshAllDataSourcesAsync();
    Task<Result<VirtualMachineSettings>> GetVirtualMachineSettingsAsync(string virtualMachineName);
    Task<Result<IList<PointSize>>> GetDataSourceModulePointSizesAsync();
    Task<Result<IDictionary<string, string>>> GetSystemPropertiesAsync(string systemName, IInterval interval);
    Task<Result<IList<AnalyticSyncStatus>>> GetSynchronizationStatusAsync();
    Task<Result> SynchronizeAsync();
    Task<Result<IList<string>>> GetClusterHostNamesAsync(string clusterName, IInterval interval);
}
