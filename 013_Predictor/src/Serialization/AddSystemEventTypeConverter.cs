/*
 * Reads AddSystemEventType values from JSON strings, matching enum names case-insensitively and
 * also accepting one extra alias string as Cloud. A string that matches neither throws a
 * JsonSerializationException. Every non-string token, such as a number or null, is passed to the
 * base converter unchanged.
 */
using System;
using Core.Serialization;
using Newtonsoft.Json;
using Predictor.Models.Plan.Events;

namespace Predictor.Serialization
{
    public class AddSystemEventTypeConverter : StringEnumConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.String)
            {
                var stringValue = (string)reader.Value;
                // The true argument makes the match ignore case, so "cloud" and "CLOUD" both
                // parse.
                if (Enum.TryParse(typeof(AddSystemEventType), stringValue, true, out var enumValue))
                {
                    return enumValue;
                }
                else if (String.Equals("Amazon", stringValue, StringComparison.OrdinalIgnoreCase))
                {
                    // Deserialize any events that used "Amazon" as an "AddSystemEventType.Cloud" instance.
                    return AddSystemEventType.Cloud;
                }
                throw new JsonSerializationException($"Unable to parse value '{reader.Value}' as AddSystemEventType.");
            }
            return base.ReadJson(reader, objectType, existingValue, serializer);
        }
    }
}
