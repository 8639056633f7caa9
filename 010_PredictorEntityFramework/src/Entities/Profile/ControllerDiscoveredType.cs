/*
 * Vendor and product text of a discovered controller.
 */
namespace Predictor.EntityFramework.Entities.Profile
{
    public class ControllerDiscoveredType
    {
        public string Vendor { get; set; }
        public string Product { get; set; }
    }
}
