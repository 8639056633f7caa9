using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Extensions;
using Newtonsoft.Json;

namespace Core.Serialization
{
	/// <inheritdoc />
	public class StringEnumConverter : Newtonsoft.Json.Converters.StringEnumConverter
	{
		/// <inheritdoc />
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
		{
			// A nullable enum is checked against its underlying enum type.
			var type = GetEnumType(objectType);
			// Strings are still handled by the base converter. This branch only guards numeric
			// input.
			if (AllowIntegerValues)
			{
				// Integer values are allowed. 
				// This means we need to check if the value is defined in the Enum, and if it is not, it's not valid. (for non-flag based Enums)
				if (reader.TokenType == JsonToken.Integer || reader.TokenType == JsonToken.String && int.TryParse(reader.Value as string, out _))
				{
					// We need to check if the enum is not a flags. If so, we need to throw an exception. Otherwise values that are not in the Enum list will still be set.
					var flags = type.GetCustomAttribute(typeof(FlagsAttribute));
					// Flags enums are skipped because combinations such as 3 are valid without
					// being declared. The value is converted to the underlying type because
					// IsDefined requires that exact type.
					if (flags == null && !Enum.IsDefined(type, Convert.ChangeType(reader.Value, Enum.GetUnderlyingType(type))))
						throw new JsonSerializationException(string.Format(CultureInfo.InvariantCulture, "Value '{0}' is not a valid value.  Valid values [{1}]",
							reader.Value, string.Join(',', Enum.GetValues(type).Cast<object>().Select(value => Convert.ChangeType(value, Enum.GetUnderlyingType(type))))));
				}
			}

			// Use the base Enum Converter Class
			try
			{
				return base.ReadJson(reader, objectType, existingValue, serializer);
			}
			catch (JsonSerializationException ex)
			{
				// Newtonsoft's message is matched by its prefix to swap in the list of valid
				// names. If the wording differs, the original exception propagates.
				if (ex.Message.StartsWith(string.Format(CultureInfo.InvariantCulture, "Error converting value \"{0}\" to type '{1}'", reader.Value, objectType)))
				{
					throw new JsonSerializationException(string.Format(CultureInfo.InvariantCulture, "Value '{0}' is not a valid value.  Valid values [{1}]", reader.Value, string.Join(',', Enum.GetNames(type))));
				}
				// Other serialization errors are rethrown unchanged.
				throw;
			}
		}

		private Type GetEnumType(Type objectType)
		{
			return objectType.CanBeNull() ? Nullable.GetUnderlyingType(objectType) : objectType;
		}

	}

}
