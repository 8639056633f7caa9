/*
 * Writes a TableDataValueViewModel as JSON by serializing only its Internal value, so the wrapper
 * object never appears in output; reading is disabled.
 */
using System;
using Newtonsoft.Json;
using Shared.Api.ViewModels.Metrics;

namespace Shared.Api.Serialization
{
    /// <summary>
    /// <para>
    /// This class represents a JSON converter for <see cref="TableDataValueViewModel" />.
    /// </para>
    /// </summary>
    public class TableDataValueViewModelConverter : JsonConverter<TableDataValueViewModel>
    {
        /// <inheritdoc />
        public override void WriteJson(JsonWriter writer, TableDataValueViewModel value, JsonSerializer serializer)
        {
            // Reusing the caller's serializer lets its settings and registered converters apply to
            // the inner value.
            serializer.Serialize(writer, value.Internal);
        }

        /// <inheritdoc />
        public override TableDataValueViewModel ReadJson(JsonReader reader, Type objectType, TableDataValueViewModel existingValue, Boolean hasExistingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override Boolean CanRead
        {
            // False tells Json.NET not to use this converter when deserializing, so ReadJson is
            // not reached.
            get { return false; }
        }
    }
}
