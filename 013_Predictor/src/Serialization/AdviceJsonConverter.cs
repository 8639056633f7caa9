/*
 * Deserializes BaseAdvice JSON into the concrete advice subtype named by the object's AdviceCode
 * property. ReadJson switches the reader to decimal number parsing around the base read. Create is
 * the hook that maps the code to a new, empty subtype instance and sets no properties itself. An
 * object without the property, or whose value is not a code the switch handles, fails with a
 * JsonSerializationException rather than producing a base instance.
 */
using System;
using Core.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predictor.Models.Results.Workload.Advice;

namespace Predictor.Serialization
{
    public class AdviceJsonConverter : JsonCustomConverter<BaseAdvice>
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            // The caller's setting is saved so it can be restored after this object, and later
            // tokens are then read the way the caller configured.
            var floatParseHandling = reader.FloatParseHandling;
            // Decimal parsing keeps fractional values such as 0.1 exact instead of turning them
            // into the nearest double.
            reader.FloatParseHandling = FloatParseHandling.Decimal;
            var rv = base.ReadJson(reader, objectType, existingValue, serializer);
            reader.FloatParseHandling = floatParseHandling;
            return rv;
        }

        protected override BaseAdvice Create(Type objectType, JObject jsonObject)
        {
            // The property name is matched case-insensitively, so both "adviceCode" and
            // "AdviceCode" are found.
            if (jsonObject.TryGetValue(nameof(AdviceCode), StringComparison.OrdinalIgnoreCase, out var jToken))
            {
                // Enum.TryParse ignores case here and also accepts numeric strings. Those succeed
                // only when they land on one of the switch cases below.
                if (Enum.TryParse(jToken.Value<string>(), true, out AdviceCode adviceCode))
                {
                    switch (adviceCode)
                    {
                        case AdviceCode.CpuService:
                            return new CpuServiceAdvice();

                        case AdviceCode.CpuQueuing:
                            return new CpuQueuingAdvice();

                        case AdviceCode.IoService:
                            return new IoServiceAdvice();

                        case AdviceCode.IoQueuing:
                            return new IoQueuingAdvice();

                        case AdviceCode.CapacityExceeded:
                            return new CapacityExceededAdvice();

                        case AdviceCode.VMwareVMCpuQueuing:
                            return new VmWareVmCpuQueuingAdvice();

                        case AdviceCode.VMwareHostCpuQueuing:
                            return new VmWareHostCpuQueuingAdvice();

                        case AdviceCode.VMwareVMContention:
                            return new VmWareContentionAdvice();

                        case AdviceCode.VMwareIoQueuing:
                            return new VmWareIoQueuingAdvice();

                        case AdviceCode.AWSCpuQueuing:
                            return new AwsCpuQueuingAdvice();

                        case AdviceCode.AWSIoBandwidthLimit:
                            return new AwsIoBandwidthLimitAdvice();

                        case AdviceCode.AzureCpuQueuing:
                            return new AzureCpuQueuingAdvice();

                        case AdviceCode.AzureIoBandwidthLimit:
                            return new AzureIoBandwidthLimitAdvice();

                    }
                }
                // Reached for strings that are not enum names and for parsed codes the switch does
                // not list; the message embeds the raw token.
                throw new JsonSerializationException($"Object had invalid '{nameof(AdviceCode)}' property '{jToken}'.");
            }
            throw new JsonSerializationException($"Object did not have '{nameof(AdviceCode)}' property.");
        }
    }
}
