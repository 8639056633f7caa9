/*
 * A labelled per-CPU and per-memory-GB price for one provider type, stamped with a numeric time
 * and an integer id.
 */
namespace Hre.Models
{
    public class DefaultPricing
    {
        public long Time { get; set; }
        public int Id { get; set; }
        public string Label { get; set; }
        public ProviderType CustomProviderType { get; set; }
        public decimal PricePerCPU { get; set; }
        public decimal PricePerMemoryGB { get; set; }
    }
}
