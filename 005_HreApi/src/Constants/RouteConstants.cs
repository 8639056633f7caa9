/*
 * Holds route name strings, each made of "Hre." followed by a name for an operation. Being const,
 * they can be used in attribute arguments, so a controller action and any code that builds links
 * to it can share one name.
 */
namespace Hre.Api.Constants
{
    /// <summary>
    /// Has only constants. Since ASP.NET Core rejects duplicate route names, any value added here
    /// must be unique.
    /// </summary>
    public class RouteConstants
    {
        /// <summary>
        /// Its value is the only one here that starts with "Hre.Api" rather than "Hre." followed by
        /// an operation name.
        /// </summary>
        public const string Api = "Hre.Api";
        public const string GetAnalyticsPassthrough = "Hre.GetAnalyticsPassthrough";
        /// <summary>
        /// The KPI names come first: thresholds, group logs, efficiency groups and their systems,
        /// then health groups and systems.
        /// </summary>
        public const string GetKpiThresholds = "Hre.GetKpiThresholds";
        public const string GetKpiGroupLogs = "Hre.GetKpiGroupLogs";
        public const string GetKpiEfficiencyGroups = "Hre.GetKpiEfficiencyGroups";
        public const string GetKpiEfficiencyGroupSystems = "Hre.GetKpiEfficiencyGroupSystems";
        public const string GetKpiHealthGroups = "Hre.GetKpiHealthGroups";
        public const string GetKpiHealthGroup = "Hre.GetKpiHealthGroup";
        public const string GetKpiHealthGroupSystems = "Hre.GetKpiHealthGroupSystems";
        public const string GetKpiHealthSystems = "Hre.GetKpiHealthSystems";
        /// <summary>
        /// Pricing names come in pairs of get and update, for default and instance pricing;
        /// instance pricing also has add and delete.
        /// </summary>
        public const string GetDefaultPricing = "Hre.GetDefaultPricing";
        public const string UpdateDefaultPricing = "Hre.UpdateDefaultPricing";
        public const string GetInstancePricing = "Hre.GetInstancePricing";
        public const string UpdateInstancePricing = "Hre.UpdateInstancePricing";
        public const string AddInstancePricing = "Hre.AddInstancePricing";
        public const string DeleteInstancePricing = "Hre.DeleteInstancePricing";
        /// <summary>
        /// Charge-back and reclamation names each split results by group, by system, and as a
        /// summary, top-n or total.
        /// </summary>
        public const string GetChargeBackResultsByGroup = "Hre.GetChargeBackResultsByGroup";
        public const string GetChargeBackResultsBySystem = "Hre.GetChargeBackResultsBySystem";
        public const string GetChargeBackResultsSummary = "Hre.GetChargeBackResultsSummary";
        public const string GetReclamationByGroup = "Hre.GetReclamationByGroup";
        public const string GetReclamationBySystem = "Hre.GetReclamationBySystem";
        public const string GetReclamationByTopn = "Hre.GetReclamationByTopn";
        public const string GetReclamationByTotal = "Hre.GetReclamationByTotal";
    }
}
