/*
 * Newtonsoft.Json converter that writes a DateTimeOffset as milliseconds since the Unix epoch and
 * reads such a count back; values of any other type are written as JToken.FromObject renders them.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Reflection;

namespace Core.Serialization
{
	/// <summary>
	/// Converts an epoch time (or Unix time) to a DateTimeOffset.
	/// </summary>
	public class EpochTimeConverter : JsonConverter
	{
		/// <inheritdoc />
		public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
		{
			if(!(value is DateTimeOffset dateTimeOffset))
				Newtonsoft.Json.Linq.JToken.FromObject(value).WriteTo(writer);
			else
				serializer.Serialize(writer, dateTimeOffset.ToUnixTimeMilliseconds());
		}

		/// <inheritdoc />
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;
			// The token text is parsed with the invariant culture, so both a JSON number and a
			// numeric string work; 1000 becomes one second past the epoch at offset zero.
			if (!long.TryParse(reader.Value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var epoch))
				throw new JsonSerializationException($"Value '{reader.Value}' is not a long.");
			return DateTimeOffset.FromUnixTimeMilliseconds(epoch);
		}

		/// <inheritdoc />
		public override bool CanConvert(Type objectType)
		{
			return typeof(DateTimeOffset).GetTypeInfo().IsAssignableFrom(objectType) || typeof(DateTimeOffset?).GetTypeInfo().IsAssignableFrom(objectType);
		}
	}
}
