/*
 * Collects the attributes of a given type from an API action's method and from the controller
 * class that declares it, using Swashbuckle's TryGetMethodInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Core.Api.Extensions
{
	public static class ApiDescriptionExtensions
	{
		public static IEnumerable<T> GetControllerAndActionAttributes<T>(this ApiDescription source)
			where T : Attribute
		{
			if (source == null)
				throw new ArgumentNullException("source");

			if (!source.TryGetMethodInfo(out var actionInfo))
				return Array.Empty<T>();

			// Union merges attributes from the controller and the action and drops duplicates;
			// when the method has no declaring type, only the action's own attributes are
			// returned.
			return actionInfo.DeclaringType?.GetCustomAttributes(true).OfType<T>()
				       .Union(actionInfo.GetCustomAttributes(true).OfType<T>())
			       ?? actionInfo.GetCustomAttributes(true).OfType<T>();
		}
	}
}
