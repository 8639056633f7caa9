/*
 * Chooses the concrete instance-definition input view model from the JSON object's "Platform"
 * field, looked up without regard to case. Amazon maps to the EC2 subtype and Azure to the Azure
 * subtype. Every other parsed platform gets the base type, and a missing or unparseable value
 * throws.
 */
using System;
using Core.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predictor.Api.ViewModels.Hardware;
using Predictor.Models.Hardware;

namespace Predictor.Api.Serialization
{
	public class InstanceDefinitionJsonConverter : JsonCustomConverter<EditInstanceDefinitionInputViewModel>
	{
		/// <inheritdoc />
		protected override EditInstanceDefinitionInputViewModel Create(Type objectType, JObject jsonObject)
		{
			// Enum.TryParse is called without ignoreCase, so the value's name must match the
			// member's case. A numeric string parses even when no member has that value and then
			// falls through to the default case.
			if (jsonObject.TryGetValue("Platform", StringComparison.OrdinalIgnoreCase, out var jToken) && Enum.TryParse<PlatformType>(jToken.Value<string>(), out var platformType))
			{
				switch (platformType)
				{
					case PlatformType.Amazon:
						return new EditEc2InstanceDefinitionInputViewModel();
					case PlatformType.Azure:
						return new EditAzureInstanceDefinitionInputViewModel();
					default:
						return new EditInstanceDefinitionInputViewModel();
				}
			}
			else
			{
				throw new JsonSerializationException("Object did not have 'Platform' property.");
			}
		}
	}
}
