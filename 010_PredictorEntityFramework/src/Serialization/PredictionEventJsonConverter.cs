/*
 * Chooses the concrete prediction event class for a JSON object from its Type property. The value
 * is parsed as a case-insensitive EventType, so "growth" and "Growth" both match. For AddSystem
 * the choice also depends on whether an Instances key is present.
 */
using Core.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Predictor.EntityFramework.Entities.Events;
using Models = Predictor.Models;

#nullable disable

namespace Predictor.EntityFramework.Serialization
{
  public class PredictionEventJsonConverter : JsonCustomConverter<PredictionEvent>
  {
    protected override PredictionEvent Create(Type objectType, JObject jsonObject)
    {
      // Enum.TryParse also accepts numeric text. A number that parses but has no case below falls
      // out of the switch and reaches the exception at the end, just like a missing Type.
      if (jsonObject.TryGetValue(nameof(PredictionEvent.Type), StringComparison.OrdinalIgnoreCase, out var typeToken) &&
          Enum.TryParse(typeToken.Value<string>(), true, out Models.EventType type))
      {
        switch (type)
        {
          case Models.EventType.Growth:
            return new GrowthEvent();
          case Models.EventType.ChangeCpu:
            return new ChangeCpuEvent();
          case Models.EventType.MoveWorkload:
            return new MoveWorkloadEvent();
          case Models.EventType.RemoveWorkload:
            return new RemoveWorkloadEvent();
          case Models.EventType.SplitWorkload:
            return new SplitWorkloadEvent();
          case Models.EventType.ChangeController:
            return new ChangeControllerEvent();
          case Models.EventType.RemoveController:
            return new RemoveControllerEvent();
          case Models.EventType.ChangeDisk:
            return new ChangeDiskEvent();
          case Models.EventType.RemoveDisk:
            return new RemoveDiskEvent();
          case Models.EventType.RemoveSystem:
            return new RemoveSystemEvent();
          case Models.EventType.AddSystem:
            // Only the key's presence is checked, not its value. An object with Instances becomes
            // a cloud system event, and any other becomes a physical one.
            var instancesExists = jsonObject.TryGetValue(
              $"{nameof(AddCloudSystemEvent.Instances)}",
              StringComparison.OrdinalIgnoreCase, out JToken value);
            if (instancesExists)
            {
              return new AddCloudSystemEvent();
            }
            return new AddPhysicalSystemEvent();
          case Models.EventType.CopySystem:
            return new CopySystemEvent();
          case Models.EventType.AddVm:
            return new AddVirtualMachineEvent();
          case Models.EventType.ChangeVmSettings:
            return new ChangeVirtualMachineSettingsEvent();
          case Models.EventType.MoveVm:
            return new MoveVirtualMachineEvent();
        }
      }

      throw new JsonSerializationException($"Object did not have '{nameof(PredictionEvent.Type)}' property.");
    }
  }
}
