/*
 * Discovered controller whose Name joins vendor and product with a space and passes the result
 * through TrimOrNull. Its disk list is excluded from JSON.
 */
using System.Collections.Generic;
using Extensions;
using Newtonsoft.Json;

namespace Predictor.Models.Profile
{
    public class DiscoveredController : DiscoveredIo
    {
        public override string Name => (Vendor + " " + Product).TrimOrNull();

        [JsonIgnore]
        public IList<DiscoveredDisk> Disks { get; set; }
    }
}
