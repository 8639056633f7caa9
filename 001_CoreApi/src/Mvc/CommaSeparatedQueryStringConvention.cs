/*
 * For each action with a parameter marked CommaSeparatedAttribute, adds a
 * SeparatedQueryStringAttribute filter that names that parameter and a comma separator.
 */
using Core.Api.Attributes;
using Core.Attributes;

using Microsoft.AspNetCore.Mvc.ApplicationModels;

using System.Linq;

namespace Core.Api.Mvc
{
    public class CommaSeparatedQueryStringConvention : IActionModelConvention
    {
        public void Apply(ActionModel action)
        {
            foreach (ParameterModel parameter in action.Parameters)
            {
                // The filter check sees filters added by earlier iterations, so an action with
                // several marked parameters gets a filter only for the first.
                if (parameter.Attributes.OfType<CommaSeparatedAttribute>().Any() && !action.Filters.OfType<SeparatedQueryStringAttribute>().Any())
                {
                    action.Filters.Add(new SeparatedQueryStringAttribute(parameter.ParameterName, ","));
                }
            }
        }
    }
}
