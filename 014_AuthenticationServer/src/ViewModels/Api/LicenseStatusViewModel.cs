/*
 * Defines the licence status resource sent as JSON: two enums for licence type and status, each
 * serialized through a custom converter, and a HAL resource class holding expiry, system count and
 * feature flags.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace AuthenticationServer.ViewModels.Api
{
    /// <summary>
    /// Overrides Newtonsoft's default integer output for enums with the Core.Serialization
    /// converter named here.
    /// </summary>
    [JsonConverter(typeof(Core.Serialization.StringEnumConverter))]
    public enum LicenseStatusType
    {
        Trial,
        Permanent
    }

    [JsonConverter(typeof(Core.Serialization.StringEnumConverter))]
    public enum LicenseStatusStatus
    {
        Ok,
        Invalid,
        Expired,
        Error
    }

    /// <summary>
    /// The saved licence's type, status, expiry and system count.
    /// </summary>
    public class LicenseStatusViewModel : Hal.Resource
    {
        public long? Expiration { get; set; }

        public int? DaysToExpiration { get; set; }

        public LicenseStatusStatus Status { get; set; }

        /// <summary>
        /// Nullable, unlike Status, so a response can carry a status with no licence type set.
        /// </summary>
        public LicenseStatusType? Type { get; set; }

        public bool IsDataCollectionEnabled { get; set; }

        public bool IsVCMEnterprise { get; set; }

        public int SystemCount { get; set; }

        public bool IsUnlimitedSystems { get; set; }
    }
}
