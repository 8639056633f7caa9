/*
 * One dated unhealthy reading: Date uses the epoch converter, and Value may be null.
 */
using System;
using Newtonsoft.Json;
using Core.Serialization;

namespace Hre.Api.ViewModels
{
    public class UnHealthyValueViewModel
    {
        [JsonConverter(typeof(EpochTimeConverter))]
        public DateTimeOffset Date { get; set; }
        public decimal? Value { get; set; }
    }
}
