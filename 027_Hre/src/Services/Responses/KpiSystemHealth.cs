/*
 * A raw system health row from the analytic service, which HreService maps into SystemHealth with
 * type-specific data.
 */
namespace Hre.Services.Responses
{
    using System.Collections.Generic;
    using Hre.Models;
    using Newtonsoft.Json;

    public class KpiSystemHealth
    {
        public string Group { get; set; }
        public string System { get; set; }
        public HealthType Type { get; set; }
        public HealthComponent Component { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// The JSON key "Values" is read into this raw string.
        /// </summary>
        [JsonProperty("Values")]
        public string ValuesString { get; set; }
        /// <summary>
        /// Ignored by JSON. The mapping casts these items to HealthValue for Unhealthy rows and to
        /// RiskValue for AtRisk rows, so any other item type makes it throw.
        /// </summary>
        [JsonIgnore]
        public IList<IHealthValue> Values { get; set; }
        public long TimePeakDailyMax { get; set; }
        public decimal? GrowthRate { get; set; }
    }
}
