/*
 * One month-indexed, optional decimal point in an at-risk series.
 */
namespace Hre.Models
{
    public class RiskValue : IHealthValue
    {
        public int Month { get; set; }

        public decimal? Value { get; set; }
    }
}
