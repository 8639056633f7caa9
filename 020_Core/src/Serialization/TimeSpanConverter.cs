using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Reflection;

namespace Core.Serialization
{
	/// <summary>
	/// TimeSpan level of granularity to use for the serialized TimeSpan
	/// </summary>
	public enum TimeSpanGranularity
	{
		/// <summary>
		/// Include only Milliseconds.
		/// </summary>
		Milliseconds,

		/// <summary>
		/// Include only seconds.
		/// </summary>
		Seconds,

		/// <summary>
		/// Include only minutes.
		/// </summary>
		Minutes
	}

	/// <summary>
	/// Converts a TimeSpan to a BigInt
	/// </summary>
	public class TimeSpanConverter : JsonConverter
	{
		/// <summary>
		/// Writer and reader must use the same granularity. A value written in minutes and read in
		/// seconds is off by a factor of 60.
		/// </summary>
		private readonly TimeSpanGranularity _granularity;

		/// <summary>
		/// Initializes a new instance of the <see cref="TimeSpanConverter"/> class.
		/// </summary>
		/// <param name="granularity">The granularity.</param>
		public TimeSpanConverter(TimeSpanGranularity granularity = TimeSpanGranularity.Seconds)
		{
			// The default is seconds.
			_granularity = granularity;
		}

		/// <inheritdoc />
		public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
		{
			if (!(value is TimeSpan timeSpan))
				Newtonsoft.Json.Linq.JToken.FromObject(value).WriteTo(writer);
			else
				serializer.Serialize(writer, Convert.ToInt64(GetGranularityValue(timeSpan)));
		}

		/// <inheritdoc />
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;
			// Integer tokens and numeric strings are accepted. Fractions are rejected.
			if (!long.TryParse(reader.Value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var epoch))
				throw new JsonSerializationException($"Value '{reader.Value}' is not a long.");
			return ParseGranularityValue(epoch);
		}

		/// <inheritdoc />
		public override bool CanConvert(Type objectType)
		{
			return typeof(TimeSpan).GetTypeInfo().IsAssignableFrom(objectType) || typeof(TimeSpan?).GetTypeInfo().IsAssignableFrom(objectType);
		}

		/// <summary>
		/// Convert.ToInt64 rounds to the nearest whole number, with ties going to even, so
		/// fractions are lost. At Minutes, 90 s writes 2 and reads back as 120 s, and 150 s (2.5)
		/// also writes 2.
		/// </summary>
		private long GetGranularityValue(TimeSpan timeSpan)
		{
			switch (_granularity)
			{
				case TimeSpanGranularity.Milliseconds: return Convert.ToInt64(timeSpan.TotalMilliseconds);
				case TimeSpanGranularity.Seconds: return Convert.ToInt64(timeSpan.TotalSeconds);
				case TimeSpanGranularity.Minutes: return Convert.ToInt64(timeSpan.TotalMinutes);
				default: throw new NotSupportedException($"Granularity '{_granularity}' is not supported.");
			}
		}

		/// <summary>
		/// This is the inverse of GetGranularityValue, but it cannot restore the fractions lost on
		/// writing.
		/// </summary>
		private TimeSpan ParseGranularityValue(long value)
		{
			switch (_granularity)
			{
				case TimeSpanGranularity.Milliseconds: return TimeSpan.FromMilliseconds(value);
				case TimeSpanGranularity.Seconds: return TimeSpan.FromSeconds(value);
				case TimeSpanGranularity.Minutes: return TimeSpan.FromMinutes(value);
				default: throw new NotSupportedException($"Granularity '{_granularity}' is not supported.");
			}
		}
	}
}
