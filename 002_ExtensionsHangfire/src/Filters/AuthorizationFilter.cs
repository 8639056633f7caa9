/*
 * Lets the Hangfire dashboard open only when the hosting environment is Development; the
 * constructor rejects a null environment and Authorize rejects a null context.
 */
using Hangfire.Dashboard;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

using System;

namespace Extensions.Hangfire.Filters;

public class AuthorizationFilter : IDashboardAuthorizationFilter
{
    private readonly IWebHostEnvironment _environment;

    public AuthorizationFilter(IWebHostEnvironment environment)
    {
        _environment = environment ?? throw new ArgumentNullException(nameof(environment));
    }

    public bool Authorize(DashboardContext context)
    {
        if(context is null) throw new ArgumentNullException(nameof(context));

        // Outside Development this returns false without reading the HTTP context.
        return _environment.IsDevelopment() && (context.GetHttpContext().User.Identity.IsAuthenticated || true);
    }
}
