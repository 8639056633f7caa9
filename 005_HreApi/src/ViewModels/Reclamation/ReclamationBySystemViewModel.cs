/*
 * HAL resource describing one system's reclamation entry within a group, with its configuration,
 * reclamation type and interval. Time is serialized through the epoch converter, and Group carries
 * the Sanitize attribute.
 */
using System;
using Hal;
using Newtonsoft.Json;
using Core.Serialization;
using Core.Attributes;

namespace Hre.Api.ViewModels.Reclamation
{
    public class ReclamationBySystemViewModel : Resource
    {

        [JsonConverter(typeof(EpochTimeConverter))]
        public DateTimeOffset Time { get; set; }
        [Sanitize]
        public string Group { get; set; }
        public string System { get; set; }
        public string Platform { get; set; }
        public int? CpuConfiguration { get; set; }
        public int? MemoryConfiguration { get; set; }
        public string ReclamationType { get; set; }
        public int IntervalHours { get; set; }
        public string IntervalName { get; set; }
    }
}
