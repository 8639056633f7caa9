/*
 * HAL resource giving the chargeback cost for one cost center at one time; Time is serialized
 * through EpochTimeConverter.
 */
using Core.Serialization;
using Hal;
using System;

namespace Hre.Api.ViewModels
{
    public class GroupChargeBackViewModel : Resource
    {
        [Newtonsoft.Json.JsonConverter(typeof(EpochTimeConverter))]
        public DateTimeOffset Time { get; set; }

        public string CostCenter { get; set; }
        public decimal ChargebackCost { get; set; }
    }
}
