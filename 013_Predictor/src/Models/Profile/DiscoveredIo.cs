/*
 * Base for discovered IO devices. Subclasses compute Name, while the internal IoName, Vendor and
 * Product are all excluded from JSON.
 */
using Newtonsoft.Json;

namespace Predictor.Models.Profile
{
    public abstract class DiscoveredIo
    {
        public abstract string Name { get; }

        [JsonIgnore]
        internal string IoName { get; set; }

        [JsonIgnore]
        public string Vendor { get; set; }

        [JsonIgnore]
        public string Product { get; set; }
    }
}
