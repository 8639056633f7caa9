/*
 * Holds a start and end instant, serialized by Json.NET under the keys "Start Time" and "End
 * Time".
 */
using System;
using Newtonsoft.Json;

namespace Predictor.Models
{
    public class DefaultTimePeriod
    {
        [JsonProperty("Start Time")]
        public DateTimeOffset StartTime { get; set; }

        [JsonProperty("End Time")]
        public DateTimeOffset EndTime { get; set; }
    }
}
