/*
 * Registers bearer token authentication under two schemes. One validates JWT access tokens
 * locally; the other sends reference tokens to the authority's introspection endpoint. The JWT
 * scheme is the default, and its ForwardDefaultSelector hands reference tokens over to the
 * introspection scheme. Further helpers adjust the JWT scheme's options. The scheme name strings
 * must match those in AddTokenAuthenticationSchemes for authorization policies to accept both
 * kinds of token.
 */
using System;
using System.Net.Http;
using Core.Api.Authentication;
using IdentityModel.AspNetCore.AccessTokenValidation;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.DependencyInjection;

namespace Core.Api.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// PostConfigure runs after every Configure for the named scheme, including the one in
        /// AddTokenAuthentication, so values set here override those settings.
        /// </summary>
        public static IServiceCollection PostConfigureJwtBearer(this IServiceCollection services, Action<JwtBearerOptions> configure)
        {
            return services.PostConfigure("BearerIdentityServerAuthenticationJwt", configure);
        }

#nullable enable
        /// <summary>
        /// Adds a named Configure for the JWT scheme; it runs before any post-configure actions.
        /// </summary>
        public static IServiceCollection ConfigureJwtBearer(this IServiceCollection services, Action<JwtBearerOptions>? configure)
        {
            if (services == null)
                throw new ArgumentNullException("services");

            return Microsoft.Extensions.DependencyInjection.OptionsServiceCollectionExtensions.Configure<JwtBearerOptions>(services, "BearerIdentityServerAuthenticationJwt", configure);
        }

        /// <summary>
        /// Works like the overload above, but the delegate also receives a TDep, through the
        /// Configure overload in the global Extensions.DependencyInjection namespace.
        /// </summary>
        public static IServiceCollection ConfigureJwtBearer<TDep>(this IServiceCollection services, Action<JwtBearerOptions, TDep> configure) where TDep : class
        {
            if (services == null)
                throw new ArgumentNullException("services");

            return global::Extensions.DependencyInjection.OptionsServiceCollectionExtensions.Configure<JwtBearerOptions, TDep>(services, "BearerIdentityServerAuthenticationJwt", configure);
        }

        public static AuthenticationBuilder AddTokenAuthentication(this IServiceCollection services, Core.Api.Authentication.AuthenticationOptions? options, string? apiName, string? apiSecret)
        {
            // A null service collection returns null instead of throwing, so callers that chain on
            // the result must handle null.
            if (services == null)
                return null!;

            if (options == null)
                throw new ArgumentNullException("options");

            if (string.IsNullOrWhiteSpace(apiName))
                throw new ArgumentNullException("apiName");

            if (string.IsNullOrWhiteSpace(apiSecret))
                throw new ArgumentNullException("apiSecret");

            // Registers a named HttpClient under this name, with a default HttpClientHandler as
            // its primary handler.
            services.AddHttpClient("IdentityModel.AspNetCore.OAuth2Introspection.BackChannelHttpClientName")
                .ConfigurePrimaryHttpMessageHandler(() => {
                    return new HttpClientHandler();
                });

            // Cached introspection results are kept in the distributed cache.
            if (options.CacheIntrospect)
                services.AddDistributedMemoryCache();

            // The JWT scheme becomes the default authentication scheme.
            return services.AddAuthentication("BearerIdentityServerAuthenticationJwt")
                .AddJwtBearer("BearerIdentityServerAuthenticationJwt", opts =>
                {
                    opts.Audience = apiName;
                    opts.Authority = options.Authority;
                    opts.RequireHttpsMetadata = options.RequireHttpsMetadata;
                    opts.BackchannelHttpHandler = new HttpClientHandler();
                    if (options.ClockSkew.HasValue)
                        opts.TokenValidationParameters.ClockSkew = options.ClockSkew.Value;
                    // Only tokens whose typ header is "at+jwt" are accepted, so JWTs of any other
                    // type are rejected.
                    opts.TokenValidationParameters.ValidTypes = new[] { "at+jwt" };
                    // Issuer entries that are not absolute URIs are dropped; because no logger is
                    // passed, nothing is logged for them.
                    opts.TokenValidationParameters.ValidIssuers = options.ValidIssuers();
                    opts.TokenValidationParameters.ValidateAudience = options.ValidateAudience;
                    opts.TokenValidationParameters.ValidAudience = options.Audience;
                    opts.TokenValidationParameters.ValidAudiences = options.Audiences;
                    opts.TokenValidationParameters.ValidateIssuer = options.ValidateIssuer;
                    // Tokens without dots, which are reference tokens, are forwarded to the
                    // introspection scheme instead of being validated as JWTs.
                    opts.ForwardDefaultSelector = Selector.ForwardReferenceToken("BearerIdentityServerAuthenticationIntrospect");
                })
                .AddOAuth2Introspection("BearerIdentityServerAuthenticationIntrospect", opts =>
                {
                    opts.ClientId = apiName;
                    opts.ClientSecret = apiSecret;
                    opts.Authority = options.Authority;
                    opts.DiscoveryPolicy.RequireHttps = options.RequireHttpsMetadata;
                    // With IntrospectJwt off, the introspection scheme skips tokens that contain
                    // dots, leaving them to the JWT scheme.
                    opts.SkipTokensWithDots = !options.IntrospectJwt;
                    opts.EnableCaching = options.CacheIntrospect;
                    // The cache duration is set only when configured; otherwise the handler's
                    // default duration stays in place.
                    if (options.CacheDuration.HasValue)
                        opts.CacheDuration = options.CacheDuration.Value;
                });
        }
    }
}
