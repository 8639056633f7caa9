/*
 * Describes a labelled instance for one provider type: its availability, CPU and memory counts and
 * price, stamped with a numeric time and id.
 */
namespace Hre.Models
{
    public class InstancePricing
    {
        public long Time { get; set; }
        public int Id { get; set; }
        public string Label { get; set; }
        public ProviderType CustomProviderType { get; set; }
        public bool Available { get; set; }
        public int CPUNumber { get; set; }
        public int MemoryNumber { get; set; }
        public decimal Price { get; set; }
    }
}
