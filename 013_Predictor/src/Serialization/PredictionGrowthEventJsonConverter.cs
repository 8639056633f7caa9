/*
 * Writes GrowthEvent objects to JSON with empty Systems, Workloads and VirtualMachines collections
 * replaced by null, and refuses to read. The actual serialization is handed back to the same
 * serializer after this converter briefly removes itself from that serializer's converter list.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predictor.Models.Events;

namespace Predictor.Serialization
{
    public class PredictionGrowthEventJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            var growthEvent = value as GrowthEvent;
            if (growthEvent == null)
            {
                //an unexpected condition
                JToken.FromObject(value).WriteTo(writer);
                return;
            }

            // The nulling is done on the passed instance itself, so after writing, the caller's
            // object holds null where these empty collections were.
            if (growthEvent.Systems != null && !growthEvent.Systems.Any())
            {
                growthEvent.Systems = null;
            }

            if (growthEvent.Workloads != null && !growthEvent.Workloads.Any())
            {
                growthEvent.Workloads = null;
            }

            if (growthEvent.VirtualMachines != null && !growthEvent.VirtualMachines.Any())
            {
                growthEvent.VirtualMachines = null;
            }

            // Without removing itself, CanConvert would match the same object again and Serialize
            // would recurse without end. Reinserting at the saved index keeps the converter order
            // unchanged for later calls.
            var index = serializer.Converters.IndexOf(this);
            serializer.Converters.Remove(this);
            serializer.Serialize(writer, growthEvent);
            serializer.Converters.Insert(index, this);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException("PredictionGrowthEventJsonConverter is only used for serializing.");
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(GrowthEvent).GetTypeInfo().IsAssignableFrom(objectType);
        }

        public override bool CanRead => false;
    }
}
