using Core.Api.Middleware;
using Core.Api.Mvc.Json;
using Core.Api.Security;
using Core.Serialization;
using Extensions.Cryptography.Extensions;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using OAuthAgent.Configuration;
using OAuthAgent.Configuration.DependencyInjection;

namespace OAuthAgent;

// The OAuth Agent requires some custom configuration
public class OAuthAgentStartup
{
    // Properties
    private readonly IWebHostEnvironment _environment;
    private readonly IConfiguration _configuration;

    // Alloow DI resolution of some services
    public OAuthAgentStartup(IWebHostEnvironment environment, IConfiguration configuration)
    {
        _configuration = configuration;
        _environment = environment;
    }

    /*
     * This method is called by the runtime and next the Configure method below.
     * Use this method to add services to the container.
     */
    public void ConfigureServices(IServiceCollection services)
    {
        // OAuth agent settings
        services.AddOptions();

        // Allow use of the extensible encrypton library
        services.AddCryptography()
            .WithOptions(_configuration.GetSection("Encryption"))
            .AddKey("pass.key", _configuration.GetSection("Encryption"))
            .AddKey("token.key", _configuration.GetSection("TokenHandler"));

        // Resolve our options
        services.Configure<OAuthAgentOptions>(_configuration.GetSection("TokenHandler"));
        // Each request gets a fresh snapshot, so consumers can inject the plain options class and
        // still see reloaded configuration.
        services.AddScoped<OAuthAgentOptions>((resolver) =>
        {
            return resolver.GetRequiredService<IOptionsSnapshot<OAuthAgentOptions>>().Value;
        });

        // Resolve our OAuth related options
        services.ConfigureSecure<AuthenticationOptions>(_configuration.GetSection("TokenHandler:Authentication"));
        services.AddScoped<AuthenticationOptions>((resolver) =>
        {
            // This reads IOptions, not a snapshot, so these values stay fixed for the app's
            // lifetime and ignore configuration reloads.
            return resolver.GetRequiredService<IOptions<AuthenticationOptions>>().Value;
        });

        // Resolve our Antiforgery options
        var antiForgeryOptionsConfig = _configuration.GetSection("TokenHandler:Antiforgery");
        // The same Antiforgery section also feeds the framework's AntiforgeryOptions below, so its
        // keys must suit both types.
        services.Configure<AntiforgeryOptions>(antiForgeryOptionsConfig);
        services.AddScoped<AntiforgeryOptions>((resolver) =>
        {
            return resolver.GetRequiredService<IOptionsSnapshot<AntiforgeryOptions>>().Value;
        });

        // Also pass config to the ASP.NET Web Framework Antiforgery library
        services.Configure<Microsoft.AspNetCore.Antiforgery.AntiforgeryOptions>(antiForgeryOptionsConfig);
        // The registered type is the framework AntiforgeryOptions, not the local class of the same
        // name.
        services.AddScoped((resolver) =>
        {
            return resolver.GetRequiredService<IOptionsSnapshot<Microsoft.AspNetCore.Antiforgery.AntiforgeryOptions>>().Value;
        });

        // Resolve our access token validation options
        services.Configure<TokenValidationOptions>(_configuration.GetSection("TokenHandler:Validation"));
        services.AddScoped((resolver) =>
        {
            return resolver.GetRequiredService<IOptionsSnapshot<TokenValidationOptions>>().Value;
        });

        // Handle Hsts
        services.ConfigureHsts(_configuration.GetSection("HttpServer:Hsts"));

        // Enable CORS if configured
        services.ConfigureCors(_configuration.GetSection("HttpServer:Cors"));

        // Handle forwarded headers
        services.ConfigureForwardedHeaders(_configuration.GetSection("HttpServer:ForwardedHeaders"));

        // Configure MVC clals to return errors in a standard format containing an error code and summarized error details,
        // then conifgure main services for the API
        services.AddControllers().AddNewtonsoftJson(config =>
        {
            // Unknown properties in request bodies are ignored rather than failing model binding.
            config.SerializerSettings.MissingMemberHandling = MissingMemberHandling.Ignore;
            config.SerializerSettings.Converters.Add(new ExceptionConverter(_environment));
            // Enums are written and read as names rather than numbers.
            config.SerializerSettings.Converters.Add(new StringEnumConverter());
            config.SerializerSettings.ContractResolver = new JsonIsEnvironmentContractResolver(_environment, true);
        }).ConfigureOAuthAgent("/oauth-agent");
    }

    /*
     * This method gets called by the runtime and after ConfigureServices().
     * You can use it to add middleware to the request processing pipeline.
     */
    public void Configure(
        IApplicationBuilder app,
        HstsOptions hstsOptions,
        Core.Api.Security.ForwardedHeadersOptions forwardedHeadersOptions)
    {
        // Global per request exception handling
        app.UseExceptionHandling();

        // Global HSTS handling
        if (hstsOptions.Enabled)
        {
            // When disabled the middleware is left out and no Strict-Transport-Security header is
            // added.
            app.UseHsts();
        }

        // Serve requests under the '/oauth-agent' path base
        app.UsePathBase("/oauth-agent");

        // Handle rewriting of X-Forwarded-*
        if (forwardedHeadersOptions.Enabled)
        {
            // Header rewriting runs before CORS and routing so both see the rewritten request
            // values.
            app.UseForwardedHeaders();
            app.UseXForwardedPath();
        }

        // Use CORS after the above since it emits custom headers
        app.UseCors();

        // Use routes to ensure that just controllers are specified in the final routing path.
        app.UseRouting();

        // Resolve endpoints within controllers
        app.UseEndpoints(endpoints =>
        {
            // MapControllers maps only attribute-routed actions; no conventional routes are added.
            endpoints.MapControllers();
        });
    }
}
