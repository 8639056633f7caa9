/*
 * An MVC action filter that URL-unescapes every string action argument before the action runs,
 * leaving other argument types unchanged.
 */
using System;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Linq;

namespace Core.Api.Filters
{
    public class DecodeAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext actionContext)
        {
            base.OnActionExecuting(actionContext);

            // The keys are copied to a list because the loop writes back into ActionArguments.
            foreach (var argument in actionContext.ActionArguments.Keys.ToList())
            {
                // If unescaping throws, the error is ignored and the original string stays in
                // place.
                try {
                    if (actionContext.ActionArguments[argument] is string text)
                        actionContext.ActionArguments[argument] = Uri.UnescapeDataString(text); 
                } catch { }
            }
        }

    }
}
