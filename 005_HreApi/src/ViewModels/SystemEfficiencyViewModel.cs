/*
 * HAL resource pairing a system's current instance with a recommended one and the resulting hourly
 * savings, tagged with its module and pricing mode.
 */
using Core.Attributes;
using Hal;
using Hre.Models;

namespace Hre.Api.ViewModels
{
    public class SystemEfficiencyViewModel : Resource
    {
        [Sanitize]
        public string System { get; set; }
        public string CurrentInstance { get; set; }
        public string RecommendedInstance { get; set; }
        public decimal HourlySavings { get; set; }
        public string Module { get; set; }
        public EfficiencyMode PricingType { get; set; }
    }
}
