/*
 * Chooses which concrete controller definition class to instantiate for a JSON object, based on
 * its IsUserDefined property. The property name is matched case-insensitively.
 */
using Core.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Predictor.EntityFramework.Entities.Hardware;

#nullable disable

namespace Predictor.EntityFramework.Serialization
{
  public class ControllerDefinitionJsonConverter : JsonCustomConverter<BaseControllerDefinition>
  {
    protected override BaseControllerDefinition Create(Type objectType, JObject jsonObject)
    {
      // The token is read as text and parsed with bool.TryParse, so true, "True" and "false" all
      // work. A missing property or an unparsable value throws.
      if (jsonObject.TryGetValue(nameof(BaseControllerDefinition.IsUserDefined), StringComparison.OrdinalIgnoreCase,
            out JToken value) &&
          bool.TryParse(value.Value<string>(), out var isUserDefined))
      {
        if (!isUserDefined)
        {
          return new ControllerDefinition();
        }

        return new UserDefinedControllerDefinition();
      }

      throw new JsonSerializationException($"Object did not have '{nameof(BaseControllerDefinition.IsUserDefined)}' property.");
    }
  }
}
