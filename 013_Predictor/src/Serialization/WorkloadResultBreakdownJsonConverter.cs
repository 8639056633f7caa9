/*
 * Json.NET converter that reads a workload breakdown and returns a CPU or IO subclass chosen by
 * its Type property. Numbers are parsed as decimal during the read.
 */
using System;
using Core.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predictor.Models.Results.Workload;

namespace Predictor.Serialization
{
    public class WorkloadResultBreakdownJsonConverter : JsonCustomConverter<Breakdown>
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            // Switches the reader to decimal parsing so that fractional numbers in a breakdown
            // keep decimal precision instead of going through double, then restores the caller's
            // setting.
            FloatParseHandling originalHandling = reader.FloatParseHandling;
            reader.FloatParseHandling = FloatParseHandling.Decimal;

            object entity = base.ReadJson(reader, objectType, existingValue, serializer);

            reader.FloatParseHandling = originalHandling;

            return entity;
        }

        /// <summary>
        /// Looks up "Type" ignoring case and parses it into BreakdownType ignoring case, so "cpu"
        /// gives a CpuBreakdown and "IO" an IoBreakdown; a missing or unparseable value, or any
        /// other enum member, ends in the same exception.
        /// </summary>
        protected override Breakdown Create(Type objectType, JObject jsonObject)
        {
            // Determine the type

            if (jsonObject.TryGetValue("Type", StringComparison.OrdinalIgnoreCase, out JToken type) && 
                Enum.TryParse(type.Value<string>(), true, out BreakdownType breakdownType))
            {
                switch (breakdownType)
                {
                    case BreakdownType.Cpu:
                        return new CpuBreakdown();

                    case BreakdownType.Io:
                        return new IoBreakdown();
                }
            }

            throw new JsonSerializationException("Object did not have 'Type' property.");
        }
    }
}
