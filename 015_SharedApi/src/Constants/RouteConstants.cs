/*
 * Holds the route names used by the Name property of the controllers' Route attributes, so links
 * can be generated by name rather than by path. Each name carries a "Shared." prefix that keeps it
 * apart from other route names in the application.
 */
namespace Shared.Api.Constants
{
    public class RouteConstants
    {
        /// <summary>
        /// Unlike the other constants, this value has no "Shared." prefix.
        /// </summary>
        public const string Api = "Api";
        /// <summary>
        /// Renaming a value changes the route name, so code that generates links with the literal
        /// name stops resolving.
        /// </summary>
        public const string GetSystemVms = "Shared.GetSystemVms";
        public const string GetSystemHost = "Shared.GetSystemHost";
        public const string GetVmSettings = "Shared.GetVmSettings";
        public const string GetSystemProperties = "Shared.GetSystemProperties";
        public const string GetDataSourceByName = "Shared.GetDataSourceByName";
        public const string GetDataSourceStatus = "Shared.GetDataSourceStatus";
        public const string RefreshAllDataSources = "Shared.RefreshAllDataSources";
        public const string RefreshDataSource = "Shared.RefreshDataSource";
        public const string GetWorkloadSets = "Shared.GetWorkloadSets";
        public const string GetWorkloadSetByName = "Shared.GetWorkloadSetByName";
        public const string GetWorkloadsForSet = "Shared.GetWorkloadsForSet";
        public const string GetWorkloadByName = "Shared.GetWorkloadByName";
        public const string GetSystemGroups = "Shared.GetSystemGroups";
        public const string GetSystemGroupByName = "Shared.GetSystemGroupByName";
        public const string GetSystemGroupSystems = "Shared.GetSystemGroupSystems";
        public const string PutLicense = "Shared.PutLicense";
        public const string GetLicense = "Shared.GetLicense";
        public const string GetServices = "Shared.GetServices";
        public const string GetServiceByName = "Shared.GetServiceByName";
        public const string SynchronizeAnalyticService = "Shared.SynchronizeAnalyticService";
    }
}
