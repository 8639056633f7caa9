/*
 * Newtonsoft.Json converter that writes a Uri as its string form and reads a JSON string back into
 * an absolute Uri.
 */
using Newtonsoft.Json;
using System;
using System.Reflection;

namespace Core.Serialization
{
	/// <summary>
	/// Converts a URI to or from a JSON String
	/// </summary>
	public class UriConverter : JsonConverter
	{
		/// <inheritdoc />
		public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
		{
			if (!(value is Uri uri))
				Newtonsoft.Json.Linq.JToken.FromObject(value).WriteTo(writer);
			else
				serializer.Serialize(writer, uri.ToString());
		}

		/// <inheritdoc />
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;
			string value = reader.Value.ToString();
			// An empty string yields null rather than a format error.
			if (string.IsNullOrEmpty(value))
				return null;
			try
			{
				return new Uri(value);
			}
			catch (UriFormatException ex)
			{
				// A parse failure becomes a JsonSerializationException that keeps the original
				// exception as its inner exception.
				throw new JsonSerializationException($"Value '{reader.Value}' is not a valid uri.", ex);
			}

		}

		/// <inheritdoc />
		public override bool CanConvert(Type objectType)
		{
			// Subclasses of Uri are also accepted.
			return typeof(Uri).GetTypeInfo().IsAssignableFrom(objectType);
		}
	}
}
