/*
 * Calendar entry whose Date is read and written as the JSON property Time through
 * EpochTimeConverter.
 */
using Core.Serialization;
using Newtonsoft.Json;
using System;

namespace Metrics.Models;

public class HighResolutionCalendarValue
{
  [JsonProperty("Time")]
  [JsonConverter(typeof(EpochTimeConverter))]
  public DateTimeOffset Date { get; set; }
}
