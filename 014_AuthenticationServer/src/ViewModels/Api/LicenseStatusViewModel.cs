using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace AuthenticationServer.ViewModels.Api
{
    /// <summary>
    /// Serialization goes through Core.Serialization's converter rather than Newtonsoft's default
    /// of writing enums as numbers.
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
}
