/*
 * At host startup, completes and checks the authentication provider settings before the agent
 * serves requests. If no provider information is configured but an authority is, it fetches that
 * authority's OpenID discovery document and copies the issuer, key set and endpoints into the
 * options. It then checks the agent's encryption key and four required provider fields, logging
 * each missing one as critical. If any check fails, it asks the host to stop through the
 * application lifetime.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using System.Net.Http;
using Duende.IdentityModel.Client;
using OAuthAgent.Configuration;
using OAuthAgent.IdentityModel.Extensions;

namespace OAuthAgent.Services
{
    public class OAuthAgentStartupHostedService : IHostedService
    {
        private readonly IServiceProvider _serviceProvider;

        public OAuthAgentStartupHostedService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        }

        /// <summary>
        /// A scope is created so that scoped services such as IOptionsSnapshot can be resolved from
        /// a singleton hosted service; it is disposed when StartAsync returns.
        /// </summary>
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            using IServiceScope scope = _serviceProvider.CreateScope();

            var authenticationOptions = scope.ServiceProvider.GetRequiredService<IOptions<AuthenticationOptions>>().Value;
            // Falls back to a no-op logger so that the checks below still run when no logger is
            // registered.
            var logger = scope.ServiceProvider.GetService<ILogger<OAuthAgentStartupHostedService>>() ?? NullLogger<OAuthAgentStartupHostedService>.Instance;

            // Collects failures instead of stopping at the first one, so every missing setting is
            // logged before a single shutdown request.
            bool good = true;
            if (authenticationOptions.ProviderInformation == null)
            {
                if (authenticationOptions.Authority.IsMissing())
                {
                    logger.LogCritical("No authority or provider information specified.");
                    Shutdown();
                }
                else
                {
                    var httpClientFactory = scope.ServiceProvider.GetRequiredService<IHttpClientFactory>();
                    // The named client is disposed at the end of this else block, after the
                    // discovery request completes.
                    using var httpClient = httpClientFactory.CreateClient("IdentityServerClient");

                    // Uses the library's default discovery policy; failures come back as an error
                    // response rather than as a thrown exception, so IsError must be checked.
                    var res = await httpClient.GetDiscoveryDocumentAsync(new DiscoveryDocumentRequest()
                    {
                        Address = authenticationOptions.Authority,
                        Policy = new DiscoveryPolicy() { }
                    }, cancellationToken);

                    if (res.IsError)
                    {
                        logger.LogCritical($"Failed requesting discovery info.{Environment.NewLine}" +
                                       $"Code: {{error}}{Environment.NewLine}" +
                                       $"RAW: {{raw}}", res.Error, res.Raw);

                        // Only transport or parsing failures carry an Exception, so it is logged
                        // separately from the error text and raw body.
                        if (res.ErrorType == ResponseErrorType.Exception)
                        {
                            logger.LogCritical($"Error loading discovery document: {res.Error}, {res.Exception}");
                        }
                    }

                    logger.LogDebug("Successfully loaded discovery document from '{authority}'.", authenticationOptions.Authority);
                    logger.LogDebug("Loaded keyset from {jwks_uri}", res.JwksUri);

                    // The null-conditional chain yields null when the response has no key set,
                    // which skips the key id log.
                    var kids = res.KeySet?.Keys?.Select(k => k.Kid);
                    if (kids != null)
                    {
                        logger.LogDebug("Keyset contains the following kids: [{kids}]", string.Join(",", kids));
                    }

                    // Fills the options instance resolved above, so the field checks below read
                    // the discovered values.
                    authenticationOptions.ProviderInformation = new ProviderInformation
                    {
                        IssuerName = res.Issuer,
                        KeySet = res.KeySet,
                        AuthorizeEndpoint = res.AuthorizeEndpoint,
                        TokenEndpoint = res.TokenEndpoint,
                        EndSessionEndpoint = res.EndSessionEndpoint,
                        UserInfoEndpoint = res.UserInfoEndpoint,
                        IntrospectionEndpoint = res.IntrospectionEndpoint,
                        RevocationEndpoint = res.RevocationEndpoint,
                        TokenEndPointAuthenticationMethods = res.TokenEndpointAuthenticationMethodsSupported
                    };
                }
            }

            // The snapshot reads the configuration current for this scope.
            var oAuthAgentOptions = scope.ServiceProvider.GetRequiredService<IOptionsSnapshot<OAuthAgentOptions>>().Value;

            var missingEncryptionKey = oAuthAgentOptions.EncryptionKey.IsMissing();
            if (missingEncryptionKey)
            {
                logger.LogCritical("Encryption key 'token.key' must be specified.");
                good = false;
            }

            var providerInformation = authenticationOptions.ProviderInformation;

            // For example, if the discovery document lacks an introspection endpoint, only that
            // check fails, but it still sets good to false and leads to shutdown.
            if (providerInformation.IssuerName.IsMissing())
            {
                logger.LogCritical("Issuer name is missing in provider information");
                good = false;
            }

            if (providerInformation.AuthorizeEndpoint.IsMissing())
            {
                logger.LogCritical("Authorize endpoint is missing in provider information");
                good = false;
            }

            if (providerInformation.TokenEndpoint.IsMissing())
            {
                logger.LogCritical("Token endpoint is missing in provider information");
                good = false;
            }

            if (providerInformation.IntrospectionEndpoint.IsMissing())
            {
                logger.LogCritical("Introspection endpoint is missing in provider information");
                good = false;
            }

            if (!good)
            {
                Shutdown();
            }
        }

        /// <summary>
        /// StopApplication only requests a graceful stop; it does not end StartAsync or the process
        /// right away.
        /// </summary>
        private void Shutdown()
        {
            var applicationLifetime = _serviceProvider.GetService<IHostApplicationLifetime>();
            applicationLifetime.StopApplication();
        }

        /// <summary>
        /// Nothing is held between calls, so there is nothing to release on stop.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
