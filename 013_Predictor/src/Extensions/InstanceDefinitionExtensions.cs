/*
 * Extension tests on an InstanceDefinition's Platform, one for Amazon and one for Azure. Each
 * throws ArgumentNullException for a null definition and is otherwise true only for its own
 * platform value.
 */
using Predictor.Models.Hardware;
using Predictor.Models.Validation;
using System;

namespace Predictor.Extensions
{
	public static class InstanceDefinitionExtensions
	{
		public static bool IsAmazonInstance(this InstanceDefinition source)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			return source.Platform is PlatformType.Amazon;
		}

		public static bool IsAzureInstance(this InstanceDefinition source)
		{
			if (source is null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			return source.Platform is PlatformType.Azure;
		}
	}
}
