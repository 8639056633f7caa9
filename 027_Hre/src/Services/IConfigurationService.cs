/*
 * Reads KPI thresholds and group logs, and reads and changes instance and default pricing. Values
 * come back unwrapped, with no Result around them, unlike IAnalyticService. Each pricing change
 * returns the updated pricing list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Hre.Models;

namespace Hre.Services
{
    public interface IConfigurationService
    {
        Task<IList<Threshold>> GetKpiThresholdsAsync();

        /// <summary>
        /// Returns KpiLog entries for the given group and time, which is a long.
        /// </summary>
        Task<IList<KpiLog>> GetKpiLogsForGroupAsync(string group, long time);

        Task<IList<InstancePricing>> GetInstancePricingAsync();

        Task<IList<InstancePricing>> UpdateInstancePricingAsync(InstancePricing model);

        Task<IList<InstancePricing>> AddInstancePricingAsync(InstancePricing model);

        Task<IList<InstancePricing>> DeleteInstancePricingAsync(InstancePricing model);

        Task<IList<DefaultPricing>> GetDefaultPricingAsync();

        /// <summary>
        /// Default pricing can only be read and updated; this interface has no add or delete for
        /// it.
        /// </summary>
        Task<IList<DefaultPricing>> UpdateDefaultPricingAsync(DefaultPricing model);
    }
}
