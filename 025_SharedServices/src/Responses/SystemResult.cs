/*
 * System description mapped from JSON keys containing spaces, such as "System Type" and "CP
 * Supported"; Environment is read as the SystemType enum, while the SystemType property keeps the
 * raw "System Type" text.
 */
using Newtonsoft.Json;
using Shared.Models;

namespace Shared.Services.Responses
{
    public class SystemResult
    {
        public string Name { get; set; }
        public SystemType Environment { get; set; }

        [JsonProperty("System Type")]
        public string SystemType { get; set; }

        [JsonProperty("CP Supported")]
        public bool CpSupported { get; set; }

        [JsonProperty("PM Supported")]
        public bool PmSupported { get; set; }

        public string Guid { get; set; }

        [JsonProperty("Extended Properties")]
        public string ExtendedProperties { get; set; }
    }
}
