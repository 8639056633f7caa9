/*
 * Chooses the prediction event system class for a JSON object. The host-system form is chosen when
 * a VirtualMachines key is present, and the plain form otherwise.
 */
using System;
using Core.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predictor.EntityFramework.Entities.Events;

#nullable disable

namespace Predictor.EntityFramework.Serialization
{
  public class PredictionEventSystemJsonConverter : JsonCustomConverter<PredictionEventSystem>
  {
    protected override PredictionEventSystem Create(Type objectType, JObject jsonObject)
    {
      // The key is matched case-insensitively and its value is ignored, so even a null
      // VirtualMachines selects the host form.
      if (jsonObject.TryGetValue(nameof(PredictionEventHostSystem.VirtualMachines), StringComparison.OrdinalIgnoreCase,
            out JToken value))
      {
        return new PredictionEventHostSystem();
      }

      return new PredictionEventSystem();
    }
  }
}
