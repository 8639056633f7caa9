/*
 * One chargeback cost for a single cost center at a given time.
 */
namespace Hre.Models
{
    using System;

    public class GroupChargeBack
    {
        public DateTimeOffset Time { get; set; }

        public string CostCenter { get; set; }

        public decimal ChargebackCost { get; set; }
    }
}
