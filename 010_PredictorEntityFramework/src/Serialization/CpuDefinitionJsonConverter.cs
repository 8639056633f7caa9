/*
 * Chooses between the user-defined and standard CPU definition classes for a JSON object. The
 * choice depends on its IsUserDefined flag, whose name is matched case-insensitively.
 */
using Core.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Predictor.EntityFramework.Entities.Hardware;

#nullable disable

namespace Predictor.EntityFramework.Serialization
{
  public class CpuDefinitionJsonConverter : JsonCustomConverter<BaseCpuDefinition>
  {
    protected override BaseCpuDefinition Create(Type objectType, JObject jsonObject)
    {
      // A JSON boolean or its text form is accepted. If the flag is absent or not parsable as a
      // bool, this throws instead of falling back to a default.
      if (jsonObject.TryGetValue(nameof(BaseCpuDefinition.IsUserDefined), StringComparison.OrdinalIgnoreCase,
            out JToken value) &&
          bool.TryParse(value.Value<string>(), out var isUserDefined))
      {
        if (isUserDefined)
        {
          return new UserDefinedCpuDefinition();
        }

        return new CpuDefinition();
      }

      throw new JsonSerializationException($"Object did not have '{nameof(BaseCpuDefinition.IsUserDefined)}' property.");
    }
  }
}
