/*
 * Holds one month's optional at-risk value; Month defaults to 1 when not set.
 */
namespace Hre.Api.ViewModels
{
    public class AtRiskValueViewModel
    {
        public int Month { get; set; } = 1;
        public decimal? Value { get; set; }
    }
}
