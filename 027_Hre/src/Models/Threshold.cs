/*
 * A named type with a low and a high decimal bound.
 */
namespace Hre.Models
{
    public class Threshold
    {
        public string Type { get; set; }
        public decimal Low { get; set; }
        public decimal High { get; set; }
    }
}
