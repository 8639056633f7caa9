/*
 * Carries only the discovered disk name for a profile update.
 */
namespace Predictor.Models.Profile
{
    public class UpdateDiskProfileDiscoveredType
    {
        public string Name { get; set; }
    }
}
