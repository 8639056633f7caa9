/*
 * Marks a controller or action for antiforgery checks by resolving the filter from the service
 * provider, so its options and logger come from dependency injection.
 */
using System;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace OAuthAgent.Attributes
{
    /// <summary>
    /// Applies antiforgery token validation to the decorated controller or action.
    /// </summary>
    public class ValidateAntiforgeryTokenAttribute : Attribute, IFilterFactory, IOrderedFilter
    {
        public IFilterMetadata CreateInstance(IServiceProvider serviceProvider)
        {
            return serviceProvider.GetRequiredService<ValidateAntiforgeryTokenAuthorizationFilter>();
        }

        public bool IsReusable => true;

        /// <summary>
        /// Runs after filters that have a lower order value.
        /// </summary>
        public int Order { get; set; } = 1000;
    }
}
