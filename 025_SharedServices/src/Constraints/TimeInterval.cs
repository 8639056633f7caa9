/*
 * A start and end time pair written as JSON "start" and "end" through EpochTimeConverter; ToString
 * joins both values into one labelled string.
 */
using System;
using Core.Serialization;
using Newtonsoft.Json;

namespace Shared.Services.Constraints
{
    public class TimeInterval : IInterval
    {
        [JsonConverter(typeof(EpochTimeConverter))]
        [JsonProperty("start")]
        public DateTimeOffset StartTime { get; set; }

        [JsonConverter(typeof(EpochTimeConverter))]
        [JsonProperty("end")]
        public DateTimeOffset EndTime { get; set; }

        public override string ToString()
        {
            return "StartTime: " + StartTime.ToString() + ", EndTime: " + EndTime.ToString();
        }
    }
}
