/*
 * A threshold's type name with its low and high decimal bounds.
 */
namespace Hre.Api.ViewModels
{
    public class ThresholdViewModel
    {
        public string Type { get; set; }
        public decimal Low { get; set; }
        public decimal High { get; set; }
    }
}
