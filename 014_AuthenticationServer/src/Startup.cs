namespace AuthenticationServer;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Configuration;
using Core.Api.Extensions;
using Core.Api.Middleware;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.JsonWebTokens;

public class Startup
{
    private readonly IWebHostEnvironment _environment;
    private readonly IConfiguration _configuration;
    private readonly ILogger<Startup> _logger;

    public Startup(IWebHostEnvironment environment,
        IConfiguration configuration,
        ILogger<Startup> logger)
    {
        _configuration = configuration;
        _logger = logger;
        _environment = environment;
    }

    public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
    {
        // Make sure these first since we use them in everything.
        app.UseExceptionHandling();
        app.UseRequestLogging();

        // Forwarded headers come before the later middleware so it sees the client's scheme and
        // host rather than the proxy's.
        app.UseForwardedHeaders();

        app.UseXForwardedPath();

        if (env.IsDevelopment())
            app.UseDeveloperExceptionPage();
        else if (_configuration.GetEndpoints().Values.Any(x => x.IsHttps()))
            app.UseHttpsRedirection();

        app.UseCookiePolicy();

        if (!_environment.IsProduction())
        {
            app.UseCors("AllowAll");
            app.UseSwagger(x =>
                {
                    x.RouteTemplate = "api/docs/{documentName}/swagger.json";
                })
                .UseSwaggerUI(x =>
                {
                    x.RoutePrefix = "api/docs";
                    // The relative "v1/swagger.json" under the "api/docs" prefix resolves to the
                    // route template above, so the document name must stay "v1".
                    x.SwaggerEndpoint("v1/swagger.json", $"Authentication Api Version 1");
                    x.OAuthClientId("swagger");
                    x.OAuthClientSecret("<swagger-client-secret>");
                    x.OAuthAppName("Authentication Server Swagger Api");
                    x.OAuthScopes("authapi.full_access");
                });
        }

        // Since IdentityServer uses the .Net JwtSecurityHandler we need to
        // clear the default inbound claim type mapping so we get back the right claims e.g., 'role' instead of http://schemas.microsoft.com/ws/2008/06/identity/claims/role
        JsonWebTokenHandler.DefaultInboundClaimTypeMap.Clear();

        app.UseHttpsRedirection();

        app.UseStaticFiles();
        app.UseAuthentication();

        app.UseRouting();
        app.UseIdentityServer();
        // Authorization must follow routing so the selected endpoint's metadata is known when
        // access is checked.
        app.UseAuthorization();
        app.UseIdentity();

        app.UseEndpoints(endpoints => { endpoints.MapControllerRoute("default", "{controller}/{action=Index}/{id?}"); });
    }

    private IEnumerable<string> ValidIssuers(AuthenticationOptions options)
    {
        var issuer = new List<string>();

        var builder = new UriBuilder(options.Authority)
        {
            Host = Dns.GetHostName()
        };

        // UriBuilder reports an empty path as "/", so the path is left out then to keep a trailing
        // slash off the issuer.
        var hasPath = builder.Path != "/";
        var authority = hasPath
            ? builder.Uri.GetComponents(UriComponents.Scheme | UriComponents.Host | UriComponents.Path | UriComponents.StrongPort, UriFormat.UriEscaped)
            : builder.Uri.GetComponents(UriComponents.Scheme | UriComponents.Host | UriComponents.StrongPort, UriFormat.UriEscaped);

        // Only variants that differ as exact strings from the configured authority are added, so
        // the list can be empty.
        if (authority != options.Authority)
            issuer.Add(authority);

        if (builder.Uri.IsDefaultPort)
        {
            var issAuthority = hasPath
                ? builder.Uri.GetComponents(UriComponents.Scheme | UriComponents.UserInfo | UriComponents.Host | UriComponents.Path | UriComponents.Query | UriComponents.Fragment, UriFormat.UriEscaped)
                : builder.Uri.GetComponents(UriComponents.Scheme | UriComponents.UserInfo | UriComponents.Host | UriComponents.Query | UriComponents.Fragment, UriFormat.UriEscaped);

            if (issAuthority != options.Authority)
                issuer.Add(issAuthority);
        }

        return issuer;
    }
}
