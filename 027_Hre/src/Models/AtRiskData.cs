/*
 * Holds at-risk health detail for one system: a count, the affected component, monthly risk
 * values, a daily peak time and an optional growth rate.
 */
namespace Hre.Models
{
    using System.Collections.Generic;

    public class AtRiskData : IHealthData
    {
        public HealthType Type => HealthType.AtRisk;
        public long Count { get; set; }
        public HealthComponent Component { get; set; }
        public IList<RiskValue> Values { get; set; } = new List<RiskValue>();
        public long TimePeakDailyMax { get; set; }
        public decimal? GrowthRate { get; set; }
    }
}
