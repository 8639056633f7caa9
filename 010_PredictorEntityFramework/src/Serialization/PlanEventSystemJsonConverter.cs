/*
 * Decides between the host-system and plain-system plan classes by checking for a VirtualMachines
 * key. The key's value is not examined. This never throws.
 */
using System;
using Core.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predictor.EntityFramework.Entities.Plan;

#nullable disable

namespace Predictor.EntityFramework.Serialization
{
  public class PlanEventSystemJsonConverter : JsonCustomConverter<IPlanEventSystem>
  {
    protected override IPlanEventSystem Create(Type objectType, JObject jsonObject)
    {
      // A key that is present counts even if its value is null or an empty array; only a missing
      // key gives PlanEventSystem.
      if (jsonObject.TryGetValue($"{nameof(PlanEventHostSystem.VirtualMachines)}", StringComparison.OrdinalIgnoreCase, out JToken value))
      {
        return new PlanEventHostSystem();
      }

      return new PlanEventSystem();
    }
  }
}
