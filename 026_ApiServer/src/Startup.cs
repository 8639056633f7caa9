/*
 * Wires up the web host by registering services, options, authorization policies and middleware
 * for an API that serves several sub-APIs under one process. The host calls the constructor with
 * the environment and configuration, then ConfigureServices to fill the container, then Configure
 * to build the request pipeline. Both phases read the two stored fields, and the environment name
 * decides whether HTTPS is enforced by filter, whether CORS is enabled and whether the OpenAPI
 * document and UI are exposed. Authentication options are bound once into a local object that
 * feeds both token authentication and the OpenAPI security definition.
 */
using Core.Api.Authentication;
using Core.Api.Extensions;
using Core.Api.Filters;
using Core.Api.Middleware;
using Core.Api.Mvc;
using Core.Api.Mvc.Json;
using Core.Api.Security;
using Core.Serialization;
using Core.Configuration;
using Extensions.Cryptography.Extensions;
using Extensions.EntityFramework.Configuration;
using Extensions.EntityFramework;
using Extensions.Hangfire;
using Extensions.Logging;
using Extensions.Logging.Extensions;
using Hangfire.Console;
using Hangfire.Monitoring.Api.Configuration;
using Hangfire.Monitoring.Api.Extensions;
using Hre.Api.Configuration.DependencyInjection;
using Hre.Configuration;
using Metrics.Api.Configuration.DependencyInjection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Logging;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json;
using Predictor.Api.Configuration.DependencyInjection;
using Predictor.Configuration;
using Predictor.Configuration.DependencyInjection;
using Predictor.EntityFramework.Configuration;
using Shared.Api.Configuration;
using Shared.Api.Configuration.DependencyInjection;
using Shared.Configuration;
using Swashbuckle.AspNetCore.SwaggerUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AnalyticOptions = Shared.Configuration.AnalyticOptions;
using MqOptions = MqConnector.Configuration.MqOptions;
using StoreOptions = Predictor.EntityFramework.Configuration.StoreOptions;

namespace Api.Server
{
    /// <summary>
    /// Holds no per-request state; the two fields are set once by the host and only read
    /// afterwards.
    /// </summary>
    public class Startup
    {
        private readonly IWebHostEnvironment _environment;
        private readonly IConfiguration _configuration;

        public Startup(IWebHostEnvironment environment, IConfiguration configuration)
        {
            _configuration = configuration;
            _environment = environment;
        }

        /// <summary>
        /// Runs once before Configure; services registered here are resolved later by the
        /// middleware and controllers that Configure adds.
        /// </summary>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddOptions();

            // Connection Strings
            services.AddConnectionStrings(_configuration);

            // Encryption
            IConfigurationSection encryptionSection = _configuration.GetSection("Encryption");
            // The key named "pass.key" is registered from the same "Encryption" section that
            // supplies the general cryptography options.
            services.AddCryptography()
                .WithOptions(encryptionSection)
                .AddKey("pass.key", encryptionSection);

            // Configure Options
            IConfigurationSection corsSection = _configuration.GetSection("HttpServer:Cors");
            services.Configure<CorsOptions>(corsSection);

            IConfigurationSection hstsSection = _configuration.GetSection("HttpServer:Hsts");
            services.ConfigureHsts(hstsSection);

            IConfigurationSection authenticationSection = _configuration.GetSection("Authentication");
            services.Configure<AuthenticationOptions>(authenticationSection);

            IConfigurationSection microservicesSection = _configuration.GetSection("AnalyticService");
            // All four option types bind from the single "AnalyticService" section, so keys there
            // are shared by each of them rather than split per service.
            services.ConfigureSecure<AnalyticOptions>(microservicesSection);
            services.ConfigureSecure<PredictorOptions>(microservicesSection);
            services.ConfigureSecure<HreOptions>(microservicesSection);
            services.ConfigureSecure<MqOptions>(microservicesSection);
            
            IConfigurationSection jobsSection = _configuration.GetSection("Jobs");
            services.Configure<JobServiceOptions>(jobsSection);

            IConfigurationSection getSystemListSection = _configuration.GetSection("Jobs:GetSystemList");
            services.Configure<GetSystemListOptions>(getSystemListSection);

            IConfigurationSection storeSection = _configuration.GetSection("Store");
            services.Configure<StoreOptions>(storeSection);

            // The same "Cache" section feeds both CacheOptions and MemoryCacheOptions, so a key
            // present in both types is set to one value for each.
            IConfigurationSection SearchCacheSection = _configuration.GetSection("Cache");
            services.Configure<CacheOptions>(SearchCacheSection);
            services.Configure<MemoryCacheOptions>(SearchCacheSection);

            services.Configure<ApiOptions>(_configuration.GetSection("Api"));

            services.Configure<SanitizeOptions>(_configuration.GetSection("InputSanitize"));

            IConfigurationSection loggingSection = _configuration.GetSection("Logging:Requests");
            services.Configure<RequestLoggingOptions>(loggingSection);

            IConfigurationSection forwardedHeadersSection = _configuration.GetSection("HttpServer:ForwardedHeaders");
            services.ConfigureForwardedHeaders(forwardedHeadersSection);
            // Options configure actions run in registration order, so this sets ForwardedHeaders
            // to All after the section-based registration above it and applies to every named
            // instance.
            services.ConfigureAll<Microsoft.AspNetCore.Builder.ForwardedHeadersOptions>(options =>
            {
                options.ForwardedHeaders = ForwardedHeaders.All;
            });

            // Authentication
            IdentityModelEventSource.ShowPII = _configuration.ShowPii();
            services.AddSingleton(_configuration);
            // Bound eagerly here because token authentication and the OpenAPI security definition
            // need the values now, before the container exists; the Configure call above only
            // registers them for later injection.
            AuthenticationOptions authOptions = new AuthenticationOptions();
            authenticationSection.Bind(authOptions);
            services.AddTokenAuthentication(authOptions, "vcm.api", "VCM_API_SECRET");

            // Every policy requires both an authenticated user and one claim; RequireClaim with
            // several values passes when the claim carries any one of them, and both requirements
            // must pass.
            services.AddAuthorization(options =>
            {
                // Scope-based policy: a token carrying only "metricsapi.read_access" satisfies
                // this one but fails "Plans Api Policy", which lists only the plans and
                // full-access scopes.
                options.AddPolicy("Api Policy", builder =>
                {
                    builder.AddTokenAuthenticationSchemes();
                    builder.RequireAuthenticatedUser();
                    builder.RequireClaim("scope", new[] { "capacityplansapi.read_access", "hreapi.read_access", "metricsapi.read_access", "capacitymanagement.full_access" });
                });
                options.AddPolicy("Plans Api Policy", builder =>
                {
                    builder.AddTokenAuthenticationSchemes();
                    builder.RequireAuthenticatedUser();
                    builder.RequireClaim("scope", new[] { "capacityplansapi.read_access", "capacitymanagement.full_access" });
                });
                options.AddPolicy("Hre Api Policy", builder =>
                {
                    builder.AddTokenAuthenticationSchemes();
                    builder.RequireAuthenticatedUser();
                    builder.RequireClaim("scope", new[] { "hreapi.read_access", "capacitymanagement.full_access" });
                });
                options.AddPolicy("Metrics Api Policy", builder =>
                {
                    builder.AddTokenAuthenticationSchemes();
                    builder.RequireAuthenticatedUser();
                    builder.RequireClaim("scope", new[] { "metricsapi.read_access", "capacitymanagement.full_access" });
                });

                // From here on, policies check the "Permission" claim instead of "scope", each
                // tied to a single permission unless more are listed.
                options.AddPolicy("ViewPlans", builder =>
                {
                    builder.AddTokenAuthenticationSchemes();
                    builder.RequireAuthenticatedUser();
                    builder.RequireClaim("Permission", new[] { "predictor.view.plans" });
                });
                options.AddPolicy("EditPlans", builder =>
                {
                    builder.AddTokenAuthenticationSchemes();
                    builder.RequireAuthenticatedUser();
                    builder.RequireClaim("Permission", new[] { "predictor.edit.plans" });
                });
                options.AddPolicy("ViewHardware", builder =>
                {
                    builder.AddTokenAuthenticationSchemes();
                    builder.RequireAuthenticatedUser();
                    builder.RequireClaim("Permission", new[] { "predictor.view.config" });
                });
                options.AddPolicy("EditHardware", builder =>
                {
                    builder.AddTokenAuthenticationSchemes();
                    builder.RequireAuthenticatedUser();
                    builder.RequireClaim("Permission", new[] { "predictor.edit.config" });
                });
                options.AddPolicy("ViewHre", builder =>
                {
                    builder.AddTokenAuthenticationSchemes();
                    builder.RequireAuthenticatedUser();
                    builder.RequireClaim("Permission", new[] { "hre.view" });
                });
                options.AddPolicy("EditHrePricing", builder =>
                {
                    builder.AddTokenAuthenticationSchemes();
                    builder.RequireAuthenticatedUser();
                    builder.RequireClaim("Permission", new[] { "hre.edit.pricing" });
                });
                // Accepts any of four view or edit permissions, so a user with only
                // "predictor.edit.plans" can still view systems.
                options.AddPolicy("ViewSystems", builder =>
                {
                    builder.AddTokenAuthenticationSchemes();
                    builder.RequireAuthenticatedUser();
                    builder.RequireClaim("Permission", new[] { "hre.view", "predictor.view.plans", "predictor.edit.plans", "monitor.view.systems" });
                });
                options.AddPolicy("AdminServices", builder =>
                {
                    builder.AddTokenAuthenticationSchemes();
                    builder.RequireAuthenticatedUser();
                    builder.RequireClaim("Permission", new[] { "admin.services" });
                });
                options.AddPolicy("ViewLicense", builder =>
                {
                    builder.AddTokenAuthenticationSchemes();
                    builder.RequireAuthenticatedUser();
                    // Same permission list as ViewSystems, so the two policies currently grant the
                    // same users.
                    builder.RequireClaim("Permission", new[] { "hre.view", "predictor.view.plans", "predictor.edit.plans", "monitor.view.systems" });
                });
                options.AddPolicy("EditLicense", builder =>
                {
                    builder.AddTokenAuthenticationSchemes();
                    builder.RequireAuthenticatedUser();
                    builder.RequireClaim("Permission", new[] { "license.edit" });
                });
                options.AddPolicy("ViewDataSource", builder =>
                {
                    builder.AddTokenAuthenticationSchemes();
                    builder.RequireAuthenticatedUser();
                    builder.RequireClaim("Permission", new[] { "predictor.view.datasource" });
                });
                options.AddPolicy("EditDataSource", builder =>
                {
                    builder.AddTokenAuthenticationSchemes();
                    builder.RequireAuthenticatedUser();
                    builder.RequireClaim("Permission", new[] { "predictor.edit.datasource" });
                });
                options.AddPolicy("ViewMetrics", builder =>
                {
                    builder.AddTokenAuthenticationSchemes();
                    builder.RequireAuthenticatedUser();
                    builder.RequireClaim("Permission", new[] { "monitor.view.systems" });
                });
            });

            // CORS settings are bound to a local object because the named policy is built at
            // registration time from concrete values.
            CorsOptions corsOptions = new CorsOptions();
            corsSection.Bind(corsOptions);
            services.AddCors(options =>
            {
                options.ConfigureCors("AllowAll", corsOptions);
            });

            // Logging
            services.AddAuditLogging(_configuration);

            // Services
            services.AddMvc(config =>
                {
                    // The filter is added only for environments that are neither Development nor
                    // Production; for example Staging gets it, while Production and Development do
                    // not.
                    if (!_environment.IsDevelopment() && !_environment.IsProduction())
                    {
                        config.Filters.Add(new RequireHttpsAttribute());
                    }
                    // The convention is added to every controller discovered by MVC, including
                    // those from the sub-APIs configured below.
                    config.Conventions.Add(new CommaSeparatedQueryStringConvention());
                })
                .AddNewtonsoftJson(config =>
                {
                    // Unknown JSON properties in request bodies are ignored instead of causing a
                    // deserialization error.
                    config.SerializerSettings.MissingMemberHandling = MissingMemberHandling.Ignore;
                    config.SerializerSettings.Converters.Add(new ExceptionConverter(_environment));
                    config.SerializerSettings.Converters.Add(new StringEnumConverter());
                    // Replaces the default resolver, so any member handling the default would do
                    // is now decided by this resolver with the environment passed in.
                    config.SerializerSettings.ContractResolver = new JsonIsEnvironmentContractResolver(_environment, true);
                })
                // Predictor Api
                .ConfigurePredictorApi(builder =>
                {
                    // The stores use the "DefaultConnection" connection string and receive the
                    // name of the assembly that contains Startup.
                    builder.AddEntityFrameworkStores((provider, options) => { options.ConfigureConnection(provider, "DefaultConnection", typeof(Startup).GetTypeInfo().Assembly.GetName().Name); }) // connection
                        .AddJobStorage((provider, config) =>
                        {
                            // Job storage shares the "DefaultConnection" string with the stores,
                            // distinguished by the "jobs" argument.
                            config.ConfigureConnection(provider, "DefaultConnection", "jobs");
                            if (_environment.IsDevelopment())
                            {
                                // Console output for jobs is registered only in Development.
                                config.UseConsole();
                            }
                        });
                }, "/api/plans")
                .ConfigureHreApi("/api/hre") // Hre Api
                .ConfigureMetricsApi("/api/metrics") // Metrics Api
                .ConfigureSharedApi("/api") // Shared Api
                .DisableHangfireApi();

            // Swagger Specification & UI
            if (!_environment.IsProduction())
            {
                // Register the Swagger generator, defining 1 or more Swagger documents
                services.AddSwaggerGen(x =>
                {
                    // The document name "v1" must match the {documentName} segment of the route
                    // template in Configure and the endpoint path given to the UI.
                    x.SwaggerDoc("v1", new OpenApiInfo
                    {
                        Title = "VCM Api",
                        Version = "v1"
                    });

                    // The XML comments file is expected next to the running binaries and named
                    // after the host assembly, alongside the four sub-API files added below.
                    string xmlFile = typeof(Startup).GetTypeInfo().Assembly.GetName().Name + ".xml";
                    string xmlPath = Path.Combine(AppContext.BaseDirectory, xmlFile);
                    x.IncludeXmlComments(xmlPath);
                    x.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, "MideNo.Shared.Api.xml"));
                    x.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, "MideNo.Predictor.Api.xml"));
                    x.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, "MideNo.Metrics.Api.xml"));
                    x.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, "MideNo.Hre.Api.xml"));

                    // Full type names become schema ids, so two types sharing a short name in
                    // different namespaces or assemblies do not collide in the generated document.
                    x.CustomSchemaIds(s => s.FullName);

                    x.AddSecurityDefinition("oauth2", new OpenApiSecurityScheme
                    {
                        Type = SecuritySchemeType.OAuth2,
                        Flows = new OpenApiOAuthFlows
                        {
                            Implicit = new OpenApiOAuthFlow
                            {
                                AuthorizationUrl = new Uri((authOptions.Authority ?? _configuration.GetBindingSchema() + "://localhost:3702") + "/connect/authorize", UriKind.Absolute),
                                TokenUrl = new Uri((authOptions.Authority ?? _configuration.GetBindingSchema() + "://localhost:3702") + "/connect/token", UriKind.Absolute),
                                Scopes = new Dictionary<string, string>
                                {
                                    { "capacitymanagement.full_access", "Full access to Capacity Management Apis" },
                                    { "capacityplansapi.read_access", "Access Capacity Plans Api" },
                                    { "hreapi.read_access", "Access Access Health, Risk, & Efficiency Api" },
                                    { "metricsapi.read_access", "Access Metrics Api" },
                                }
                            }
                        }
                    });

                    // Receives the same four scope names declared in the security definition
                    // above.
                    x.OperationFilter<AuthorizeCheckOperationFilter>(new List<string> { "capacitymanagement.full_access", "capacityplansapi.read_access", "hreapi.read_access", "metricsapi.read_access" });
                    x.OperationFilter<AppendAuthorizeToSummaryOperationFilter>();
                });
            }
        }

        /// <summary>
        /// Middleware runs in the order added, so each step only sees requests that the earlier
        /// steps pass on.
        /// </summary>
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Added first so that it wraps every middleware registered after it.
            app.UseExceptionHandling();
            app.UseRequestLogging();

            // Placed before routing, CORS and authorization so that later steps see the forwarded
            // scheme and client values instead of those of the proxy.
            app.UseForwardedHeaders();
            app.UseXForwardedPath();

            app.UsePredictor();
            
            // CORS and the OpenAPI endpoints are added only outside Production, matching the
            // condition used for AddSwaggerGen in ConfigureServices.
            if (!_environment.IsProduction())
            {
                // Use Cors outside production.
                app.UseCors("AllowAll");

                // Use Swagger, make available in the /api/docs/v1/swagger.json location.
                // https://github.com/domaindrivendev/Swashbuckle.AspNetCore
                app.UseSwagger(x => { x.RouteTemplate = "api/docs/{documentName}/swagger.json"; });

                // Use Swagger UI, make available in the /api/docs location.
                app.UseSwaggerUI(x =>
                {
                    // The endpoint path is relative to this prefix, so the UI at /api/docs loads
                    // /api/docs/v1/swagger.json, which the route template above produces for
                    // document "v1".
                    x.RoutePrefix = "api/docs";
                    x.SwaggerEndpoint("v1/swagger.json", "VCM Api Version 1");
                    x.OAuthClientId("swagger");
                    x.OAuthClientSecret("<swagger-client-secret>");
                    x.OAuthScopes("capacitymanagement.full_access");
                });
            }

            // UseRouting must come before UseAuthorization so the matched endpoint's policies are
            // known when authorization runs, and both before UseEndpoints.
            app.UseRouting();
            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                // With this pattern, a request to /Plans goes to the Index action of the Plans
                // controller, and a third path segment, if present, binds to id.
                endpoints.MapControllerRoute("default", "{controller}/{action=Index}/{id?}");
            });
        }
    }
}
