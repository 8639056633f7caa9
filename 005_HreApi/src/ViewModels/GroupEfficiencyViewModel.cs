/*
 * HAL resource giving a group's hourly savings, module and pricing mode, with Name marked for
 * sanitizing.
 */
using Core.Attributes;
using Core.Serialization;
using Hal;
using Hre.Models;

namespace Hre.Api.ViewModels
{
    public class GroupEfficiencyViewModel : Resource
    {

        [Sanitize]
        public string Name { get; set; }

        public decimal HourlySavings { get; set; }

        public string Module { get; set; }

        public EfficiencyMode PricingType { get; set; }
    }
}
