using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Hal.Json
{
    /// <summary>
    /// Writes a Link as a HAL link object. The relation is left out because the resource converter
    /// already uses it as the property name.
    /// </summary>
    public class LinkConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer,
            object? value,
            JsonSerializer serializer)
        {
            if (value is not Link link)
            {
                JToken.FromObject(value).WriteTo(writer);
                return;
            }

            // Used only to apply the configured naming strategy to property names, for example
            // camel case.
            DefaultContractResolver? contractResolver = serializer.ContractResolver as DefaultContractResolver;

            // This null check is to make bloody sure that href isn't blank so that we only ever write columns that means something.
            if (!string.IsNullOrEmpty(link.Href))
            {
                writer.WriteStartObject();

                // Properties are read from the runtime type, so public properties added by a Link
                // subclass are written too.
                System.Reflection.PropertyInfo[] properties = link.GetType()
                    .GetProperties()
                    .Where(x => !string.Equals(x.Name, nameof(Link.Relation))).ToArray();

                foreach (System.Reflection.PropertyInfo property in properties)
                {
                    object? propValue = property.GetValue(link);

                    if (propValue != null)
                    {
                        // Templated is written only when true, and other properties only when not
                        // null. For example, href "/orders/{id}" adds "templated": true, while
                        // "/orders" leaves it out.
                        if (!string.Equals(nameof(Link.Templated), property.Name) || (bool)propValue)
                        {
                            // Note that we only write a property if its defined. This allows us to have the smallest amount of
                            // output given our current model.
                            writer.WritePropertyName(contractResolver?.GetResolvedPropertyName(property.Name) ?? property.Name);

                            serializer.Serialize(writer, propValue);
                        }
                    }
                }

                writer.WriteEndObject();

                return;
            }

            // A link without an href is written as JSON null, not as an empty object.
            writer.WriteNull();
        }

        public override bool CanRead => false;

        public override object ReadJson(JsonReader reader,
            Type objectType,
            object? existingValue,
            JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(Link).IsAssignableFrom(objectType);
        }
    }
}
