/*
 * Carries only the discovered controller name for a profile update.
 */
namespace Predictor.Models.Profile
{
    public class UpdateControllerProfileDiscoveredType
    {
        public string Name { get; set; }
    }
}
