/*
 * Vendor and product text of a discovered disk.
 */
namespace Predictor.EntityFramework.Entities.Profile
{
    public class DiskDiscoveredType
    {
        public string Vendor { get; set; }
        public string Product { get; set; }
    }
}
