using Hal;

namespace Shared.Api.ViewModels.Configuration
{
    /// <summary>
    /// License usage: the current system count next to the licensed maximum.
    /// </summary>
    public class LicenseStatusViewModel : Resource
    {
        /// <summary>
        /// Count of systems watched or configured.
        /// </summary>
        public int SystemCount { get; set; }

        /// <summary>
        /// Maximum count of systems allowed by license.
        /// </summary>
        public int LimitCount { get; set; }
    }
}
