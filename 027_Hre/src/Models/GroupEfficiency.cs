/*
 * Adds hourly savings, module and efficiency mode to a group name.
 */
namespace Hre.Models
{
    public class GroupEfficiency : Group
    {
        public decimal HourlySavings { get; set; }
        public string Module { get; set; }
        public EfficiencyMode PricingType { get; set; }
    }
}
