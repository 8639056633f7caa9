/*
 * HAL resource summarizing a group's health at one time: counts of all systems, of analyzed
 * systems, and of systems at risk or unhealthy.
 */
using Core.Attributes;
using Core.Serialization;
using Hal;
using System;

namespace Hre.Api.ViewModels
{
    public class GroupHealthViewModel : Resource
    {

        [Sanitize]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(EpochTimeConverter))]
        public DateTimeOffset Time { get; set; }

        public long RiskCount { get; set; }

        public long UnhealthyCount { get; set; }

        public long SystemCount { get; set; }

        public long AnalyzedCount { get; set; }
    }
}
