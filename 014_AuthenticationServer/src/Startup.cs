/*
 * Sets up the authentication server's services and HTTP pipeline when the host starts, with
 * ConfigureServices run before Configure. ConfigureServices binds the configuration sections to
 * options and registers the PostgreSQL contexts, ASP.NET Core Identity with the project's stores
 * and managers, and the sign-in framework with its configuration and operational stores and
 * several of its services replaced. It also registers the bearer, LDAP and SAML schemes, the
 * permission policies, MVC, the seeders and the Hangfire jobs. Some of these registrations share
 * the configuration root: its EF-backed LDAP sources become services, and its SAML sources listen
 * to context change trackers so that saved settings can reload the SAML options. Configure then
 * adds the middleware in the order in which requests pass through it.
 */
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
using System.IO;
using System.Reflection;
using AuthenticationServer.Authorization;
using AuthenticationServer.Extensions;
using AuthenticationServer.Filters;
using AuthenticationServer.Middleware;
using AuthenticationServer.Seeders;
using AuthenticationServer.Services;
using AuthenticationServer.Services.Email;
using AuthenticationServer.Services.Events;
using AuthenticationServer.Services.ResponseHandling;
using AuthenticationServer.Services.Token;
using AuthenticationServer.Services.Validation;
using AuthenticationServer.ViewModels.Api;
using AuthenticationServer.ViewModels.Api.Ldap;
using AutoMapper.Extensions.ExpressionMapping;
using BrareRa.Licensing;
using Core.Api.Mvc.Json;
using Core.Api.Security;
using Core.EntityFramework;
using Core.EntityFramework.Configuration;
using Core.EntityFramework.Services;
using Core.Serialization;
using Duende.IdentityServer.Configuration;
using global::Extensions.Cryptography.Extensions;
using global::Extensions.EntityFramework;
using global::Extensions.EntityFramework.Configuration;
using global::Extensions.Hangfire;
using global::Extensions.Logging.Extensions;
using Hangfire;
using Hangfire.Monitoring.Api.Configuration;
using Hangfire.Monitoring.Api.Extensions;
using Identity.Configuration;
using Identity.EntityFramework;
using Identity.EntityFramework.Configuration;
using Identity.EntityFramework.Stores;
using Identity.Jobs;
using Identity.Models;
using Identity.Services;
using Identity.Stores;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.OpenApi.Models;
using MideNo.Identity.Configuration;
using MideNo.Identity.EntityFramework.Stores;
using MideNo.Identity.Stores;
using Newtonsoft.Json;
using AuthenticationOptions = AuthenticationServer.Configuration.AuthenticationOptions;
using Claim = Identity.Models.Claim;
using EventsOptions = AuthenticationServer.Configuration.EventsOptions;

public class Startup
{
    /// <summary>
    /// ConfigureServices checks this environment to leave Swagger out in Production, and the JSON
    /// contract resolver also receives it.
    /// </summary>
    private readonly IWebHostEnvironment _environment;
    /// <summary>
    /// The configuration must be an IConfigurationRoot, because ConfigureServices casts it to read
    /// its providers, and any other IConfiguration implementation would throw InvalidCastException
    /// there.
    /// </summary>
    private readonly IConfiguration _configuration;
    /// <summary>
    /// The only use of this logger here is the call that loads the certificates.
    /// </summary>
    private readonly ILogger<Startup> _logger;

    /// <summary>
    /// The host supplies all three arguments through dependency injection when it builds Startup.
    /// </summary>
    public Startup(IWebHostEnvironment environment,
        IConfiguration configuration,
        ILogger<Startup> logger)
    {
        _configuration = configuration;
        _logger = logger;
        _environment = environment;
    }

    /// <summary>
    /// Registers what the controllers, seeders, services and middleware use: the settings, the
    /// identity, configuration and grant contexts on PostgreSQL, ASP.NET Core Identity with the
    /// project's stores, the sign-in framework with the project's validators and services, the
    /// "Ldap" and "Saml" schemes, the API's token authentication and policies, MVC with views,
    /// CORS, Swagger and the jobs.
    /// </summary>
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddOptions();
        services.AddConnectionStrings(_configuration);
        // This assembly's name is the migrations assembly for every context, and it is also the
        // base name of the XML documentation file that Swagger reads.
        var migrationsAssembly = typeof(Startup).GetTypeInfo().Assembly.GetName().Name;
        // This local function matches AddDbContext's (provider, options) overload, so every
        // context registered with it connects through the same DefaultConnection string and keeps
        // its migrations in this assembly.
        void Database(IServiceProvider provider, DbContextOptionsBuilder options) =>
            options.ConfigureConnection(provider, "DefaultConnection", migrationsAssembly);

        var encryptionSection = _configuration.GetSection("Encryption");
        // The cryptography services take their options and a key named pass.key from the
        // Encryption section, and EncryptionOptions is also bound from that section so it can be
        // injected on its own.
        services.AddCryptography()
            .WithOptions(encryptionSection)
            .AddKey("pass.key", encryptionSection);
        services.Configure<EncryptionOptions>(encryptionSection);

        var corsSection = _configuration.GetSection("HttpServer:Cors");
        services.Configure<CorsOptions>(corsSection);
        services.ConfigureHsts(_configuration.GetSection("HttpServer:Hsts"));
        services.ConfigureForwardedHeaders(_configuration.GetSection("HttpServer:ForwardedHeaders"));

        var authenticationSection = _configuration.GetSection("Authentication");
        services.ConfigureSecure<AuthenticationOptions>(authenticationSection);
        services.Configure<IdentityProviderOptions>(_configuration.GetSection("IdentityProvider"));
        services.Configure<EventsOptions>(_configuration.GetSection("IdentityProvider:Events"));
        services.ConfigureSecure<ClientsOptions>(_configuration.GetSection("Clients"));
        services.ConfigureSecure<SmtpOptions>(_configuration.GetSection("Smtp"));
        services.Configure<LdapAuthenticationOptions>(_configuration.GetSection("Ldap"));
        services.Configure<SamlAuthenticationOptions>(_configuration.GetSection("Saml"));
        // These are two named instances of the same certificate type, so consumers must request
        // them by name through IOptionsMonitor or IOptionsSnapshot.
        services.Configure<Core.Configuration.ClientCertificate>("SigningKeyCredentials", _configuration.GetSection("IdentityProvider:Certificate"));
        services.Configure<Core.Configuration.ClientCertificate>("HttpServer", _configuration.GetSection("HttpServer:Endpoints:Https:Certificate"));
        services.Configure<JobServiceOptions>(_configuration.GetSection("Jobs"));
        // The configuration object is registered under IConfiguration as the same instance this
        // class holds.
        services.AddSingleton(_configuration);

        // Contexts; the LDAP settings context tells the configuration source of its changes.
        services.AddDbContext<MetaContext>(Database);
        services.AddDbContext<IdentityContext>(Database);
        services.AddDbContext<LdapContext>(Database);
        // Each EF-backed LDAP configuration provider on the root exposes its source as a
        // singleton. With none, nothing is registered; with several, resolving a single instance
        // returns the last one.
        foreach (var provider in ((IConfigurationRoot)_configuration).Providers.OfType<EfLdapConfigurationProvider>())
            services.AddSingleton<IEfConfigurationSource<LdapContext>>(provider.Source);
        // The SAML settings source hears of the settings (saved through the LDAP context) and of the
        // SAML options (saved through the identity context); the SAML scheme's options are built
        // again when the configuration is read again.
        var samlSources = ((IConfigurationRoot)_configuration).Providers.OfType<EfSamlConfigurationProvider>().Select(x => x.Source).ToList();
        // Attaches the listeners of every SAML source to the context's change tracker and returns
        // the same context. With no SAML providers, the list is empty and the context is returned
        // untouched.
        T Listened<T>(T context) where T : DbContext
        {
            samlSources.ForEach(x => x.AttachListeners(context.ChangeTracker));
            return context;
        }
        // These scoped factories are registered after AddDbContext, so resolving LdapContext or
        // IdentityContext uses them because the last registration wins, and each scope's context
        // carries the listeners. ActivatorUtilities still resolves the context's constructor
        // arguments from the provider.
        services.AddScoped(provider => Listened(ActivatorUtilities.CreateInstance<LdapContext>(provider)));
        services.AddScoped(provider => Listened(ActivatorUtilities.CreateInstance<IdentityContext>(provider)));
        // Ties the Saml2Options named "Saml" to the configuration's reload token, so the options
        // monitor discards its cached instance and builds a new one whenever the configuration
        // reports a change.
        services.AddSingleton<Microsoft.Extensions.Options.IOptionsChangeTokenSource<Sustainsys.Saml2.AspNetCore2.Saml2Options>>(
            new Microsoft.Extensions.Options.ConfigurationChangeTokenSource<Sustainsys.Saml2.AspNetCore2.Saml2Options>("Saml", _configuration));
        // Data protection keys (LDAP passwords) are kept where the encryption options say, for as
        // long as they say.
        var encryptionOptions = new EncryptionOptions();
        encryptionSection.Bind(encryptionOptions);
        // Without a KeyPath, the keys go to a "keys" folder resolved against the process's current
        // working directory.
        var dataProtection = services.AddDataProtection().PersistKeysToFileSystem(new DirectoryInfo(encryptionOptions.KeyPath ?? "keys"));
        // Only a configured lifetime replaces the data protection default; a missing value leaves
        // the default in place.
        if (encryptionOptions.KeyLifetime is { } keyLifetime)
            dataProtection.SetDefaultKeyLifetime(keyLifetime);

        // Users, roles, claims, preferences, settings and the licence.
        var userAccountOptions = new UserAccountOptions();
        // This instance is bound once at start and registered as the same object, and its parts
        // also become Identity's options, so later changes to the section reach neither of them.
        _configuration.GetSection("UserAccount").Bind(userAccountOptions);
        services.AddSingleton(userAccountOptions);
        services.AddIdentity<User, Role>(options =>
            {
                options.SignIn = userAccountOptions.SignIn;
                options.Lockout = userAccountOptions.Lockout;
                options.Password = userAccountOptions.Password;
                options.User = userAccountOptions.User;
                // These settings make Identity read the user id, name and role from the short
                // "sub", "name" and "role" claims. Those names stay unmapped after Configure
                // clears the inbound claim type map.
                options.ClaimsIdentity.UserIdClaimType = "sub";
                options.ClaimsIdentity.UserNameClaimType = "name";
                options.ClaimsIdentity.RoleClaimType = "role";
            })
            .AddUserStore<UserStore>()
            .AddRoleStore<RoleStore>()
            .AddUserManager<UserService>()
            .AddRoleManager<RoleService<Role>>()
            .AddDefaultTokenProviders();
        services.AddScoped<IClaimStore<Claim>, ClaimStore>();
        services.AddScoped<IClaimService<Claim>, ClaimService<Claim>>();
        services.AddScoped<ISettingsStore, SettingsStore>();
        services.AddScoped<ILdapAuthenticationOptionsStore, LdapAuthenticationOptionsStore>();
        services.AddScoped<ISamlAuthenticationOptionsStore, SamlAuthenticationOptionsStore>();
        services.AddSingleton<ILdapProtector, LdapProtector>();
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddScoped<IConfigurationService, ConfigurationService>();
        services.AddScoped<ILdapAuthenticationService, LdapAuthenticationService>();
        // AutoMapper scans only the assemblies already loaded into the domain whose full name
        // starts with the given prefix. An assembly that has not been loaded at this point
        // contributes nothing.
        services.AddAutoMapper(configuration => configuration.AddExpressionMapping(),
            AppDomain.CurrentDomain.GetAssemblies().Where(x => x.FullName!.StartsWith("MideNo")));

        // The sign-in framework, with the project's own services in place of its defaults.
        var identityProviderSection = _configuration.GetSection("IdentityProvider");
        var eventsOptions = new EventsOptions();
        identityProviderSection.GetSection("Events").Bind(eventsOptions);
        var identityServer = services.AddIdentityServer(options =>
            {
                options.IssuerUri = identityProviderSection.GetValue<string>("Issuer");
                options.Events.RaiseSuccessEvents = eventsOptions.RaiseSuccessEvents;
                options.Events.RaiseFailureEvents = eventsOptions.RaiseFailureEvents;
                options.Events.RaiseInformationEvents = eventsOptions.RaiseInformationEvents;
                options.Events.RaiseErrorEvents = eventsOptions.RaiseErrorEvents;
            })
            .AddConfigurationStore(options => options.ConfigureDbContext = x => x.ConfigureConnection(_configuration.GetConnectionString("DefaultConnection"), ConnectionType.PostgreSql, migrationsAssembly))
            .AddOperationalStore(options => options.ConfigureDbContext = x => x.ConfigureConnection(_configuration.GetConnectionString("DefaultConnection"), ConnectionType.PostgreSql, migrationsAssembly))
            .AddAspNetIdentity<User>();
        // Both certificate sections are passed under their configuration paths as keys, together
        // with the logger.
        identityServer.AddCertificateFromFile(new Dictionary<string, IConfigurationSection>
        {
            ["IdentityProvider:Certificate"] = identityProviderSection.GetSection("Certificate"),
            ["HttpServer:Endpoints:Https:Certificate"] = _configuration.GetSection("HttpServer:Endpoints:Https:Certificate"),
        }, _logger);
        // These registrations come after AddIdentityServer and AddAspNetIdentity, so resolving
        // these interfaces returns the project's types instead of the ones those calls add.
        services.AddTransient<Duende.IdentityServer.Services.IProfileService, ProfileService>();
        services.AddTransient<Duende.IdentityServer.Services.IEventService, EventService>();
        services.AddTransient<Duende.IdentityServer.Services.IEventSink, EventLoggingSink>();
        services.AddTransient<IAuthenticationEventLogger, AuthenticationEventLogger>();
        services.AddTransient<IUserManagementEventLogger, UserManagementEventLogger>();
        services.AddTransient<Duende.IdentityServer.Validation.IRedirectUriValidator, RedirectUriValidator>();
        // ClientSecretValidator is registered once, and both the framework's interface and the
        // project's interface forward to that registration. Being transient, each resolution still
        // creates a new instance.
        services.AddTransient<ClientSecretValidator>();
        services.AddTransient<Duende.IdentityServer.Validation.IClientSecretValidator>(x => x.GetRequiredService<ClientSecretValidator>());
        services.AddTransient<Services.Validation.IClientSecretValidator>(x => x.GetRequiredService<ClientSecretValidator>());
        // This follows the same pattern as the client secret validator: one concrete registration,
        // with both refresh token service interfaces forwarding to it.
        services.AddTransient<RefreshTokenService>();
        services.AddTransient<Duende.IdentityServer.Services.IRefreshTokenService>(x => x.GetRequiredService<RefreshTokenService>());
        services.AddTransient<Services.Token.IRefreshTokenService>(x => x.GetRequiredService<RefreshTokenService>());
        services.AddTransient<ITokenSecretParser, DefaultTokenSecretParser>();
        services.AddTransient<IRefreshIntrospectionRequestValidator, RefreshIntrospectionRequestValidator>();
        services.AddTransient<Duende.IdentityServer.Validation.IIntrospectionRequestValidator, IntrospectionRequestValidator>();
        services.AddTransient<Duende.IdentityServer.ResponseHandling.IIntrospectionResponseGenerator, IntrospectionResponseGenerator>();

        // Sign-in schemes: the API's bearer tokens, LDAP and SAML.
        var authenticationOptions = new AuthenticationOptions();
        authenticationSection.Bind(authenticationOptions);
        // Adds the bearer scheme for the API, an LDAP scheme whose successful sign-ins are written
        // to Identity's external cookie scheme, and a SAML scheme.
        services.AddTokenAuthentication(authenticationOptions, "authentication.api", "AUTHENTICATION_API_SECRET")
            .AddLdapAuthentication("Ldap", "LDAP", options => options.SignInScheme = IdentityConstants.ExternalScheme)
            .AddSamlAuthentication("Saml", "SAML");
        services.AddSingleton<IAuthorizationHandler, IsOwnerHandler>();
        services.AddAuthorization(options =>
        {
            // Each policy accepts only the token schemes, requires an authenticated user, and
            // requires a claim of the given type that has any one of the values. For example, "Api
            // Policy" passes a token whose scope claim is either of its two values.
            void Policy(string name, string type, params string[] values) => options.AddPolicy(name, builder =>
            {
                builder.AddTokenAuthenticationSchemes();
                builder.RequireAuthenticatedUser();
                builder.RequireClaim(type, values);
            });
            Policy("Api Policy", "scope", "authapi.full_access", "capacitymanagement.full_access");
            Policy("CreateUser", "Permission", "auth.create.user");
            Policy("DeleteUser", "Permission", "auth.delete.user");
            Policy("EditLdapSettings", "Permission", "ldap.edit");
            Policy("EditSamlSettings", "Permission", "saml.edit");
            Policy("EditLicense", "Permission", "license.edit");
            Policy("EditUser", "Permission", "auth.edit.user");
            // Checked against the user whose password changes: the user's own, or with the permission.
            options.AddPolicy("ChangePassword", builder =>
            {
                builder.AddTokenAuthenticationSchemes();
                builder.RequireAuthenticatedUser();
                builder.AddRequirements(new IsOwnerRequirement("auth.reset.password"));
            });
        });

        // Mail, the sign-in page's model, the API's model factories and the page filters.
        services.AddTransient<IEmailSender, SmtpEmailSender>();
        services.AddTransient<ISmsSender, SmsSender>();
        services.AddScoped<ILoginModelService, LoginModelService>();
        services.AddSingleton<IActionContextAccessor, ActionContextAccessor>();
        // Each scope builds its IUrlHelper from the current action context, which it takes from
        // the IActionContextAccessor registered just above.
        services.AddScoped<IUrlHelper>(x => x.GetRequiredService<IUrlHelperFactory>().GetUrlHelper(x.GetRequiredService<IActionContextAccessor>().ActionContext));
        services.AddScoped<IModelFactory, ModelFactory>();
        services.AddScoped<ILdapModelFactory, LdapModelFactory>();
        services.AddScoped<SecurityHeadersAttribute>();

        // Seeding: the schema version history, identity, clients and resources, and grants.
        services.AddScoped<IContextSeeder, IdentitySeeder>();
        services.AddScoped<IContextSeeder, ConfigurationSeeder>();
        services.AddScoped<IContextSeeder, GrantSeeder>();
        services.AddScoped<IDatabaseSeeder, DefaultDatabaseSeeder>();

        // Jobs: the LDAP credentials are encrypted again at start and when read with a retired key.
        services.AddHangfire((provider, configuration) => configuration.ConfigureConnection(provider, "DefaultConnection", "jobs"));
        services.AddHangfireServer();
        services.AddHangfireMonitoringServices();
        services.AddScoped<EncryptExpiredLdapCredentials>();
        services.AddJob<EncryptExpiredLdapCredentialsOnStartup>();
        services.AddHostedService<StartupJobsService>();

        // The CORS options are bound once into a local instance for the "AllowAll" policy, apart
        // from the CorsOptions registered from the same section. A later change to the section
        // therefore leaves the policy as it is.
        var corsOptions = new CorsOptions();
        corsSection.Bind(corsOptions);
        services.AddCors(options => options.ConfigureCors("AllowAll", corsOptions));
        services.AddAuditLogging(_configuration);

        // Plain-text bodies (a single preference's value) are read by the project's raw body formatter.
        services.AddControllersWithViews(options => options.InputFormatters.Insert(0, new AuthenticationServer.Formatters.RawRequestBodyFormatter()))
            .AddNewtonsoftJson(config =>
            {
                // Unknown JSON members are ignored instead of failing binding, and enums are read
                // and written by name.
                config.SerializerSettings.MissingMemberHandling = MissingMemberHandling.Ignore;
                config.SerializerSettings.Converters.Add(new StringEnumConverter());
                config.SerializerSettings.ContractResolver = new JsonIsEnvironmentContractResolver(_environment, true);
            })
            .AddHalJsonFormatters()
            // The job-monitoring API of 024, which the references bring in, is not served here.
            .DisableHangfireApi();

        // Swagger generation is registered only outside Production. Configure applies the same
        // check before adding the Swagger middleware, so that middleware is never added without
        // these services.
        if (!_environment.IsProduction())
        {
            services.AddSwaggerGen(x =>
            {
                x.SwaggerDoc("v1", new OpenApiInfo { Title = "Authentication Api", Version = "v1" });
                // The XML documentation file named after the assembly is read from the
                // application's base directory, so the build must place it there.
                x.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, migrationsAssembly + ".xml"));
            });
        }
    }


    /// <summary>
    /// Middleware runs in the order it is added here, so each step sees only what the earlier steps
    /// have already set on the request.
    /// </summary>
    public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
    {
        // Make sure these first since we use them in everything.
        app.UseExceptionHandling();
        app.UseRequestLogging();

        // Forwarded headers are applied before redirection and authentication so that those steps
        // see the scheme and client address the proxy received.
        app.UseForwardedHeaders();

        app.UseXForwardedPath();

        // Development uses the developer exception page. In other environments, HTTPS redirection
        // is added at this point when any configured endpoint uses HTTPS.
        if (env.IsDevelopment())
            app.UseDeveloperExceptionPage();
        else if (_configuration.GetEndpoints().Values.Any(x => x.IsHttps()))
            app.UseHttpsRedirection();

        app.UseCookiePolicy();

        if (!_environment.IsProduction())
        {
            app.UseCors("AllowAll");
            // The Swagger JSON and UI are served under api/docs, and the UI signs in with the
            // "swagger" client and the authapi.full_access scope.
            app.UseSwagger(x =>
                {
                    x.RouteTemplate = "api/docs/{documentName}/swagger.json";
                })
                .UseSwaggerUI(x =>
                {
                    x.RoutePrefix = "api/docs";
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

        // Static files come before authentication, so a request for an existing file is answered
        // without running the sign-in steps.
        app.UseStaticFiles();
        app.UseAuthentication();

        // Routing comes after authentication and before the sign-in framework and authorization,
        // so the endpoint is chosen before authorization evaluates its policies.
        app.UseRouting();
        app.UseIdentityServer();
        app.UseAuthorization();
        app.UseIdentity();

        // A single conventional route: a path such as /Home maps to HomeController.Index with no
        // id, and /Home/Edit/5 maps to Edit with id 5.
        app.UseEndpoints(endpoints => { endpoints.MapControllerRoute("default", "{controller}/{action=Index}/{id?}"); });
    }

    private IEnumerable<string> ValidIssuers(AuthenticationOptions options)
    {
        var issuer = new List<string>();

        var builder = new UriBuilder(options.Authority)
        {
            Host = Dns.GetHostName()
        };

        // UriBuilder reports a path of "/" when the authority has none, so a path is kept only
        // when one was actually given.
        var hasPath = builder.Path != "/";
        var authority = hasPath
            ? builder.Uri.GetComponents(UriComponents.Scheme | UriComponents.Host | UriComponents.Path | UriComponents.StrongPort, UriFormat.UriEscaped)
            : builder.Uri.GetComponents(UriComponents.Scheme | UriComponents.Host | UriComponents.StrongPort, UriFormat.UriEscaped);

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

        // The list is empty when every derived form equals the configured authority.
        return issuer;
    }
}
