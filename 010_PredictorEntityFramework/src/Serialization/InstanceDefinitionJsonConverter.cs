/*
 * Picks the concrete instance definition class for a JSON object from its IsUserDefined flag. True
 * yields the user-defined class and false the standard one.
 */
using System;
using Core.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predictor.EntityFramework.Entities.Hardware;

#nullable disable

namespace Predictor.EntityFramework.Serialization
{
  public class InstanceDefinitionJsonConverter : JsonCustomConverter<BaseInstanceDefinition>
  {
    protected override BaseInstanceDefinition Create(Type objectType, JObject jsonObject)
    {
      // The property name is matched case-insensitively and its value is parsed as text. If the
      // flag is missing or unparsable, no instance is chosen and the method throws.
      if (jsonObject.TryGetValue(nameof(BaseInstanceDefinition.IsUserDefined), StringComparison.OrdinalIgnoreCase,
            out JToken value) &&
          bool.TryParse(value.Value<string>(), out var isUserDefined))
      {
        if (isUserDefined)
        {
          return new UserDefinedInstanceDefinition();
        }

        return new InstanceDefinition();
      }

      throw new JsonSerializationException($"Object did not have '{nameof(BaseInstanceDefinition.IsUserDefined)}' property.");
    }
  }
}
