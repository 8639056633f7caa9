/*
 * One system's chargeback row at a given time. It records where the system sits (cost center,
 * group, module, instance), how it is sized and used, its hourly and chargeback cost, and the
 * chargeback type and hour counts for a named interval.
 */
namespace Hre.Models
{
    using System;

    public class SystemChargeBack
    {
        public DateTimeOffset Time { get; set; }

        public string CostCenter { get; set; }

        public string Group { get; set; }

        public string System { get; set; }

        public string Module { get; set; }

        public string Instance { get; set; }

        public int CpuConfiguration { get; set; }

        public int MemoryConfiguration { get; set; }

        public decimal CpuUtilization { get; set; }

        public decimal HourlyCost { get; set; }

        public decimal ChargebackCost { get; set; }

        public string ChargeBackType { get; set; }

        public int ChargeBackHours { get; set; }

        public int IntervalHours { get; set; }

        public string IntervalName { get; set; }
    }
}
