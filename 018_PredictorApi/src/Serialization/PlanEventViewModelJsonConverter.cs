/*
 * Maps a plan event's numeric "Id" field, found without regard to case, to the matching concrete
 * event view model. The JSON then deserializes into a typed subclass instead of the general one.
 * Ids with no case of their own get the plain PlanEventViewModel. A missing or non-integer Id
 * throws.
 */
using System;
using Core.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predictor.Api.ViewModels.Plan.Events;

namespace Predictor.Api.Serialization
{
	public class PlanEventViewModelJsonConverter : JsonCustomConverter<IPlanEventViewModel>
	{
		/// <inheritdoc />
		protected override IPlanEventViewModel Create(Type objectType, JObject jsonObject)
		{
			// The token is read as a string before int.TryParse, so both the JSON number 5 and the
			// string "5" select the same case.
			if (jsonObject.TryGetValue("Id", StringComparison.OrdinalIgnoreCase, out var jToken) && int.TryParse(jToken.Value<string>(), out var id))
			{
				// The mapped ids leave gaps: 3, 4, 9, 10, 11, 17 and 18 have no case and reach the
				// default.
				switch (id)
				{
					case 1:
					{
						return new GrowthOverTimeEventViewModel();
					}
					case 2:
					{
						return new ImmediateGrowthEventViewModel();
					}
					case 5:
					{
						return new MoveVirtualMachineEventViewModel();
					}
					case 6:
					{
						return new MoveWorkloadEventViewModel();
					}
					case 7:
					{
						return new RemoveWorkloadsEventViewModel();
					}
					case 8:
					{
						return new SplitWorkloadEventViewModel();
					}
					case 12:
					{
						return new AddSystemEventViewModel();
					}
					case 13:
					{
						return new AddVirtualMachineEventViewModel();
					}
					case 14:
					{
						return new ChangeControllerEventViewModel();
					}
					case 15:
					{
						return new ChangeCpuEventViewModel();
					}
					case 16:
					{
						return new ChangeDiskEventViewModel();
					}
					case 19:
					{
						return new RemoveControllerEventViewModel();
					}
					case 20:
					{
						return new RemoveDiskEventViewModel();
					}
					case 21:
					{
						return new RemoveSystemEventViewModel();
					}
					case 22:
					{
						return new CopySystemEventViewModel();
					}
					case 23:
					{
						return new CopyVirtualMachineEventViewModel();
					}
					case 24:
					{
						return new ChangeVirtualMachineSettingsEventViewModel();
					}
					case 25:
					{
						return new RemoveVirtualMachineEventViewModel();
					}
					// Any integer that is not listed, including negative values and zero, yields
					// the general view model rather than an error.
					default:
					{
						return new PlanEventViewModel();
					}
				}
			}
			else
			{
				throw new JsonSerializationException("Object did not have 'Id' property.");
			}
		}
	}
}
