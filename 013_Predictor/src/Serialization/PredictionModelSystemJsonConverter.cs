/*
 * Writes PredictionModelSystem objects and their subtypes as JSON in a fixed property order: Name,
 * then the ModelInput text as a nested object under "Abr", then Profile for
 * PredictionSystemProfile instances only, then WorkloadAttributes. Property names go through the
 * serializer's DefaultContractResolver when it is one, so naming strategies such as camel case
 * apply. Reading is disabled.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Predictor.Models;

namespace Predictor.Serialization
{
    public class PredictionModelSystemJsonConverter : JsonConverter
    {

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            // Null when the resolver is not a DefaultContractResolver; each name lookup then falls
            // back to the plain C# name.
            var contractResolver = serializer.ContractResolver as DefaultContractResolver;
            var predictionModelSystem = value as PredictionModelSystem;
            if (predictionModelSystem == null)
            {
                // Values of other types are written through JToken.FromObject, which uses default
                // serializer settings.
                JToken.FromObject(value).WriteTo(writer);
                return;
            }
            writer.WriteStartObject();
            writer.WritePropertyName(contractResolver?.GetResolvedPropertyName(nameof(PredictionModelSystem.Name)) ?? nameof(PredictionModelSystem.Name));
            serializer.Serialize(writer, predictionModelSystem.Name);
            writer.WritePropertyName(contractResolver?.GetResolvedPropertyName("Abr") ?? "Abr");
            // ModelInput must hold a JSON object; JObject.Parse throws otherwise, and the parsed
            // result is written as nested JSON rather than a quoted string.
            serializer.Serialize(writer, JObject.Parse(predictionModelSystem.ModelInput));
            var predictionModelSystemWithProfile = value as PredictionSystemProfile;
            if (predictionModelSystemWithProfile != null) //ProfileOnly case
            {
                writer.WritePropertyName(contractResolver?.GetResolvedPropertyName(nameof(PredictionSystemProfile.Profile)) ?? nameof(PredictionSystemProfile.Profile));
                serializer.Serialize(writer, predictionModelSystemWithProfile.Profile);
            }
            writer.WritePropertyName(contractResolver?.GetResolvedPropertyName("WorkloadAttributes") ?? "WorkloadAttributes");
            serializer.Serialize(writer, predictionModelSystem.WorkloadAttributes);
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException("PredictionSystemJsonConverter is only used for serializing.");
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches PredictionModelSystem and every type derived from it, so subclasses such as
            // PredictionSystemProfile also use this converter.
            return typeof(PredictionModelSystem).GetTypeInfo().IsAssignableFrom(objectType);
        }

        /// <summary>
        /// False, so Json.NET never calls ReadJson and reads these types without this converter.
        /// </summary>
        public override bool CanRead => false;
    }
}
