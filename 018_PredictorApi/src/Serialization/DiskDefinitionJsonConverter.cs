/*
 * Picks which concrete disk input view model to create from the JSON object's "Rotational" field,
 * matched without regard to case: true gives the rotational subtype, false gives the base type,
 * and anything else fails deserialization.
 */
using System;
using Core.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predictor.Api.ViewModels.Hardware;

namespace Predictor.Api.Serialization
{
	public class DiskDefinitionJsonConverter : JsonCustomConverter<EditDiskDefinitionInputViewModel>
	{
		/// <inheritdoc />
		protected override EditDiskDefinitionInputViewModel Create(Type objectType, JObject jsonObject)
		{
			// The value is read as a string and then parsed, so both a JSON boolean and the string
			// "True" work, while a field holding something like "yes" takes the same error path as
			// a missing field.
			if (jsonObject.TryGetValue("Rotational", StringComparison.OrdinalIgnoreCase, out var jToken) && bool.TryParse(jToken.Value<string>(), out var rotational))
			{
				return rotational
					? (EditDiskDefinitionInputViewModel) new EditRotationalDiskDefinitionInputViewModel()
					: new EditDiskDefinitionInputViewModel();
			}
			else
			{
				throw new JsonSerializationException("Object did not have 'Rotational' property.");
			}
		}
	}
}
