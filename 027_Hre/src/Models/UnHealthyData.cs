/*
 * Unhealthy detail for one system: a count, the affected component and a dated value series that
 * starts out empty.
 */
namespace Hre.Models
{
    using System.Collections.Generic;

    public class UnHealthyData : IHealthData
    {
        public HealthType Type => HealthType.Unhealthy;
        public long Count { get; set; }
        public HealthComponent Component { get; set; }
        public IList<HealthValue> Values { get; set; } = new List<HealthValue>();
    }
}
