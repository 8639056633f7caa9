/*
 * Discovered disk named from its vendor and product, joined by a space, then passed through
 * TrimOrNull.
 */
using Extensions;

namespace Predictor.Models.Profile
{
    public class DiscoveredDisk : DiscoveredIo
    {
        public override string Name => (Vendor + " " + Product).TrimOrNull();
    }
}
