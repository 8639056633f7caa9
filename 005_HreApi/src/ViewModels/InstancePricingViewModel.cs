/*
 * Read model for one instance price entry: id, label, provider type, availability, CPU and memory
 * counts, and price.
 */
using Hre.Models;

namespace Hre.Api.ViewModels
{
    public class InstancePricingViewModel
    {
        public int Id { get; set; } 
        public  string Label { get; set; }
        public ProviderType CustomProviderType { get; set; }
        public bool Available { get; set; }
        public int CPUNumber { get; set; }

        public int MemoryNumber { get; set; }

        public decimal Price { get; set; }
    }
}
