using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;

namespace Core.Serialization
{
	/// <summary>
	/// This allows additional information to be sent in the JSON other than the object itself. This is useful for polymorphic (inherited) types.
	/// </summary>
	public abstract class JsonCustomConverter<T> : JsonConverter
	{
		/// <summary>
		/// Creates the object instance. The resulting type will be used for deserialization.
		/// </summary>
		/// <param name="objectType">The expected type for deserialization.</param>
		/// <param name="jsonObject">The JSON object. This allows additional information to be sent in the JSON. This is useful for polymorphic (inherited) types.</param>
		/// <returns>The object instance to be deserialized.</returns>
		protected abstract T Create(Type objectType, JObject jsonObject);

		/// <inheritdoc />
		/// <exception cref="NotSupportedException">JsonCustomConverter is only used for deserializing.</exception>
		public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
		{
			throw new NotSupportedException("JsonCustomConverter is only used for deserializing.");
		}

		/// <inheritdoc />
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
		{
			// A JSON null returns null without calling Create.
			if (reader.TokenType == JsonToken.Null)
				return null;

			// Load JObject from stream
			JObject jObject = JObject.Load(reader);

			// The whole object is loaded first so Create can inspect any field to pick a concrete
			// type, such as a discriminator. The properties are then filled onto that instance.
			T? target = Create(objectType, jObject);

			// Create must return an instance. Returning null is treated as a deserialization
			// error.
			if(target == null)
				throw new JsonSerializationException("No object created.");

			// Populate the object properties
			serializer.Populate(jObject.CreateReader(), target);

			return target;
		}

		/// <inheritdoc />
		public override bool CanConvert(Type objectType)
		{
			// Subtypes of T match as well, so one converter covers a whole hierarchy.
			return typeof(T).GetTypeInfo().IsAssignableFrom(objectType);
		}

		/// <inheritdoc />
		public override bool CanWrite
		{
			// Because of this, Newtonsoft uses its default writer, and WriteJson is reached only
			// if it is called directly.
			get { return false; }
		}
	}
}
