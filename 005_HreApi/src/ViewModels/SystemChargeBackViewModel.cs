/*
 * HAL resource for one system's chargeback record: its configuration, CPU utilization, hourly and
 * chargeback cost, chargeback type and hours, and reporting interval. Time is written through the
 * epoch converter rather than the default date format, and Group carries the Sanitize attribute.
 * It is the element type of the by-system chargeback collection.
 */
using System;
using Hal;
using Newtonsoft.Json;
using Core.Serialization;
using Core.Attributes;

namespace Hre.Api.ViewModels
{
    public class SystemChargeBackViewModel : Resource
    {
        [JsonConverter(typeof(EpochTimeConverter))]
        public DateTimeOffset Time { get; set; }
        public string CostCenter { get; set; }
        [Sanitize]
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
