/*
 * Json.NET converter for TableDataValueViewModel. Writing serializes the view model's
 * ExpandoObject, so each stored key becomes a property of a flat JSON object. Reading deserializes
 * a JSON object into a string-keyed dictionary and builds a new view model from it.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using Shared.Extensions;
using Shared.Api.ViewModels.Metrics;
using Newtonsoft.Json;

namespace Shared.Api.Serialization
{
    public class TableDataValueViewModelConverter : JsonConverter<TableDataValueViewModel>
    {
        public override void WriteJson(JsonWriter writer, TableDataValueViewModel value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value.Internal);
        }

        public override TableDataValueViewModel ReadJson(JsonReader? reader, Type objectType, TableDataValueViewModel? existingValue, bool hasExistingValue, JsonSerializer? serializer)
        {
            var properties = serializer.Deserialize<IDictionary<string, object>>(reader);

            return new TableDataValueViewModel(properties);
        }
    }
}
