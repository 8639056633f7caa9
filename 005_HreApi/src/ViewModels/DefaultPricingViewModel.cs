/*
 * Read model for default pricing: a label, a provider type, and prices per CPU and per GB of
 * memory.
 */
using Hre.Models;

namespace Hre.Api.ViewModels
{
    public class DefaultPricingViewModel
    {
        public string Label { get; set; }
        public ProviderType CustomProviderType {get; set;}
        public decimal PricePerCPU { get; set; }
        public decimal PricePerMemoryGB { get; set; }
    }
}
