/*
 * Registers what the agent's controllers and filters resolve at runtime. Most services use TryAdd,
 * so an application that registers its own implementation before calling AddOAuthAgent keeps it.
 * The antiforgery setup, HTTP client, AutoMapper and hosted service are added unconditionally.
 * Most implementations are scoped, giving one instance per request scope.
 */
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Net.Http;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.IdentityModel.JsonWebTokens;
using OAuthAgent.IdentityModel;
using OAuthAgent.Services;
using OAuthAgent.Services.Encryption;
using OAuthAgent.Services.Token;
using OAuthAgent.ViewModels;

namespace OAuthAgent.Configuration.DependencyInjection
{
    public static class OAuthAgentServiceCollectionExtensions
    {        
        public static IServiceCollection AddOAuthAgent(this IServiceCollection services)
        {
            if (services == null)            
                throw new ArgumentNullException(nameof(services));            

            services.AddAntiforgery(opts =>
            {
                // IAntiforgery then reads the request token from this header when the antiforgery
                // filter validates a request.
                opts.HeaderName = "X-OAUTHAGENT-CSRF";
            });

            services.TryAddSingleton<IHttpContextAccessor, HttpContextAccessor>();

            services.TryAddScoped<ICookieEncryptor, CookieEncryptor>();

            services.TryAddScoped<ICookieService, CookieService>();

            services.TryAddScoped<IOidcService, OidcService>();

            services.TryAddScoped<ILogoutBridgeService, LogoutBridgeService>();

            services.TryAddScoped<ITokenParser, TokenParser>();

            // The default validator is NoIdentityValidationTokenValidator; register another
            // ITokenValidator before this call to change it.
            services.TryAddScoped<ITokenValidator, NoIdentityValidationTokenValidator>();
                            
            services.TryAddScoped<ICryptoHelper, CryptoHelper>();

            services.TryAddScoped<IModelFactory, ModelFactory>();
            
            services.TryAddScoped<JsonWebTokenHandler>();

            services.TryAddScoped<Core.Serialization.ISerializer, Core.Serialization.JsonSerializer>();

            // Consumers obtain this client through IHttpClientFactory using the same Constants
            // name.
            services.AddHttpClient(Constants.HttpClientName)
                .ConfigurePrimaryHttpMessageHandler(() =>
                    new HttpClientHandler());
            
            // Scoped, so ValidateAntiforgeryTokenAttribute.CreateInstance can resolve it from the
            // request's service provider.
            services.TryAddScoped<Attributes.ValidateAntiforgeryTokenAuthorizationFilter>();

            services.TryAddSingleton<Attributes.ValidateAntiforgeryTokenAttribute>();

            // Null source collections map to null, not empty. Profiles are searched only in
            // assemblies already loaded at this point whose name starts with
            // "MideNo.OAuthAgent".
            services.AddAutoMapper(configuration =>
            {
                configuration.AllowNullCollections = true;
                configuration.AllowNullDestinationValues = true;
            }, AppDomain.CurrentDomain.GetAssemblies().Where(x => x.FullName != null && x.FullName.StartsWith("MideNo.OAuthAgent")), ServiceLifetime.Transient);
                        
            services.AddHostedService<OAuthAgentStartupHostedService>();

            return services;
        }
    }
}
