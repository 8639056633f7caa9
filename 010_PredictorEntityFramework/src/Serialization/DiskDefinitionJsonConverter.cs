/*
 * Picks the concrete disk definition class for deserialization from the IsUserDefined property,
 * whose name is matched case-insensitively.
 */
using Core.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Predictor.EntityFramework.Entities.Hardware;

#nullable disable

namespace Predictor.EntityFramework.Serialization
{
  public class DiskDefinitionJsonConverter : JsonCustomConverter<BaseDiskDefinition>
  {
    protected override BaseDiskDefinition Create(Type objectType, JObject jsonObject)
    {
      // The value is parsed from its text form, so both true and "true" are accepted. A missing or
      // non-boolean value throws the exception below.
      if (jsonObject.TryGetValue(nameof(BaseDiskDefinition.IsUserDefined), StringComparison.OrdinalIgnoreCase,
            out JToken value) &&
          bool.TryParse(value.Value<string>(), out var isUserDefined))
      {
        if (!isUserDefined)
        {
          return new DiskDefinition();
        }

        return new UserDefinedDiskDefinition();
      }

      throw new JsonSerializationException($"Object did not have '{nameof(BaseDiskDefinition.IsUserDefined)}' property.");
    }
  }
}
