/*
 * Efficiency result for one system: its current and recommended instance, hourly savings, module
 * and efficiency mode.
 */
namespace Hre.Models
{
    public class SystemEfficiency
    {
        public string System { get; set; }
        public string CurrentInstance { get; set; }
        public string RecommendedInstance { get; set; }
        public decimal HourlySavings { get; set; }
        public string Module { get; set; }
        public EfficiencyMode PricingType { get; set; }
    }
}
