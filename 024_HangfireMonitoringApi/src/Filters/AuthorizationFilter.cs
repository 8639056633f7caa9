/*
 * Grants Hangfire dashboard access only when the request's user passes IsSpecialAdministrator and
 * is authenticated. A null context throws.
 */
using System;
using System.Security.Claims;
using Core.Api.Extensions;
using Hangfire.Dashboard;

namespace Hangfire.Monitoring.Api.Filters
{
    public class AuthorizationFilter : IDashboardAuthorizationFilter
    {
        public bool Authorize(DashboardContext context)
        {
            if (context == null) throw new ArgumentNullException(nameof(context));

            var user = context.GetHttpContext().User;

            return user.IsSpecialAdministrator() && user.Identity.IsAuthenticated;
        }
    }
}
