/*
 * Chooses the concrete plan event class for a JSON object from the number in its Id property. Each
 * case compares that number against a PlanEventType value. Any number without a matching case
 * still deserializes, as a plain PlanEvent. Only a missing or non-integer Id is rejected.
 */
using Core.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using Predictor.EntityFramework.Entities.Plan;
using Predictor.EntityFramework.Entities.Plan.Events;

#nullable disable

namespace Predictor.EntityFramework.Serialization
{
  public class PlanEventJsonConverter : JsonCustomConverter<IPlanEvent>
  {
    protected override IPlanEvent Create(Type objectType, JObject jsonObject)
    {
      // The token is read as text and parsed with the invariant culture, so both 5 and "5" give 5.
      // Surrounding whitespace and a leading sign are allowed, but "5.0" fails and leads to the
      // exception at the end.
      if (jsonObject.TryGetValue(nameof(PlanEvent.Id), StringComparison.OrdinalIgnoreCase, out var idToken) && int.TryParse(idToken.Value<string>(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var id))
      {
        // Id here holds the event kind, not a record key; each case casts the enum to int so it
        // can be compared with the parsed number.
        switch (id)
        {
          case (int)Models.PlanEventType.GrowthOverTimeEvent:
            return new GrowthOverTimeEvent();
          case (int)Models.PlanEventType.ImmediateGrowthEvent:
            return new ImmediateGrowthEvent();
          case (int)Models.PlanEventType.MoveVm:
            return new MoveVirtualMachineEvent();
          case (int)Models.PlanEventType.MoveWorkload:
            return new MoveWorkloadEvent();
          case (int)Models.PlanEventType.RemoveWorkloadsEvent:
            return new RemoveWorkloadsEvent();
          case (int)Models.PlanEventType.SplitWorkload:
            return new SplitWorkloadEvent();
          case (int)Models.PlanEventType.AddSystem:
            return new AddSystemEvent();
          case (int)Models.PlanEventType.AddVm:
            return new AddVirtualMachineEvent();
          case (int)Models.PlanEventType.ChangeController:
            return new ChangeControllerEvent();
          case (int)Models.PlanEventType.ChangeCpu:
            return new ChangeCpuEvent();
          case (int)Models.PlanEventType.ChangeDisk:
            return new ChangeDiskEvent();
          case (int)Models.PlanEventType.RemoveController:
            return new RemoveControllerEvent();
          case (int)Models.PlanEventType.RemoveDisk:
            return new RemoveDiskEvent();
          case (int)Models.PlanEventType.RemoveSystem:
            return new RemoveSystemEvent();
          case (int)Models.PlanEventType.CopySystem:
            return new CopySystemEvent();
          case (int)Models.PlanEventType.CopyVirtualMachine:
            return new CopyVirtualMachineEvent();
          case (int)Models.PlanEventType.ChangeVmSettings:
            return new ChangeVirtualMachineSettingsEvent();
          case (int)Models.PlanEventType.RemoveVirtualMachine:
            return new RemoveVirtualMachineEvent();
          // Unknown numbers return the base class instead of throwing, so event kinds not listed
          // above still load with their common fields.
          default:
            return new PlanEvent();
        }
      }

      throw new JsonSerializationException($"Object did not have '{nameof(PlanEvent.Id)}' property.");
    }
  }
}
