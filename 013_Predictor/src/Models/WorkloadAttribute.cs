/*
 * Workload entry with an optional type and optional numeric limits, whose name is read from and
 * written to the JSON key "Workload".
 */
using System.ComponentModel.DataAnnotations.Schema;
using Core.Attributes;
using Newtonsoft.Json;
using Shared.Models;

namespace Predictor.Models
{
    public class WorkloadAttribute : Workload
    {
        /* Properties */

        [JsonProperty("Workload")]
        public override string Name { get; set; }

        public WorkloadAttributeType? Type { get; set; }

        /// <summary>
        /// Each limit may be null; when set it must be above zero, since the minimum is excluded,
        /// with an upper bound of 10000 for Users and of decimal.MaxValue for the other two.
        /// </summary>
        [Core.Attributes.Range(typeof(decimal), "0", "10000", IncludeMinimum = false)]
        public decimal? Users { get; set; }

        [Core.Attributes.Range(typeof(decimal), "0", "79228162514264337593543950335", IncludeMinimum = false)]
        public decimal? TransactionRate { get; set; }

        [Core.Attributes.Range(typeof(decimal), "0", "79228162514264337593543950335", IncludeMinimum = false)]
        public decimal? ConcurrencyLimit { get; set; }
    }
}
