/*
 * Authenticates a client from an already parsed secret. The client is looked up among enabled
 * clients. Public clients, meaning those not requiring a secret or allowed only implicit grants,
 * pass without a secret check; the rest must match one of their configured secrets through the
 * secrets-list validator. Each outcome raises a client authentication event, failure or success.
 * The returned result has its Client, Secret and Confirmation filled only on success.
 */
using System;
using System.Threading.Tasks;
using Duende.IdentityServer.Events;
using Duende.IdentityServer.Models;
using Duende.IdentityServer.Services;
using Duende.IdentityServer.Stores;
using Duende.IdentityServer.Validation;
using Microsoft.Extensions.Logging;

namespace AuthenticationServer.Services.Validation
{
    public class ClientSecretValidator : Duende.IdentityServer.Validation.ClientSecretValidator, IClientSecretValidator
    {

        /// <summary>
        /// The clients.
        /// </summary>
        private readonly IClientStore _clients;

        /// <summary>
        /// The validator.
        /// </summary>
        private readonly ISecretsListValidator _validator;

        /// <summary>
        /// The events.
        /// </summary>
        private readonly IEventService _events;

        /// <summary>
        /// The logger
        /// </summary>
        private readonly ILogger<Duende.IdentityServer.Validation.ClientSecretValidator> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientSecretValidator"/> class.
        /// </summary>
        /// <param name="clients">The clients.</param>
        /// <param name="parser">The parser.</param>
        /// <param name="validator">The validator.</param>
        /// <param name="events">The events.</param>
        /// <param name="logger">The logger.</param>
        public ClientSecretValidator(IClientStore clients, ISecretsListParser parser, ISecretsListValidator validator, IEventService events, ILogger<Duende.IdentityServer.Validation.ClientSecretValidator> logger) : base(clients, parser, validator, events, logger)
        {
            // The base constructor receives the same services. Keeping them here lets
            // ValidateAsync below use them directly.
            _clients = clients;
            _validator = validator;
            _events = events;
            _logger = logger;
        }

        public async Task<ClientSecretValidationResult> ValidateAsync(ParsedSecret secret)
        {
            _logger.LogDebug("Start client validation");

            // Every rejection path returns this one failure result, which has IsError set and no
            // client.
            var fail = new ClientSecretValidationResult { IsError = true };

            var client = await _clients.FindEnabledClientByIdAsync(secret.Id);
            if (client == null)
            {
                // Unknown and disabled clients are reported alike, and the failure event is raised
                // before returning.
                await RaiseFailureEventAsync(secret.Id, "Unknown client");
                _logger.LogError("No client with id '{clientId}' found. aborting", secret.Id);
                return fail;
            }

            SecretValidationResult? secretValidationResult = null;
            // For a public client, secretValidationResult stays null, so Confirmation on the
            // success result is null as well.
            if (client.RequireClientSecret == false || client.IsImplicitOnly())
            {
                _logger.LogDebug("Public Client - skipping secret validation success");
            }
            else
            {
                // The parsed secret is compared against all secrets configured for the client. A
                // mismatch raises a failure event under the client's ID.
                secretValidationResult = await _validator.ValidateAsync(client.ClientSecrets, secret);
                if (secretValidationResult.Success == false)
                {
                    await RaiseFailureEventAsync(client.ClientId, "Invalid client secret");
                    _logger.LogError("Client secret validation failed for client: {clientId}.", client.ClientId);
                    return fail;
                }
            }

            _logger.LogDebug("Client validation success");

            var success = new ClientSecretValidationResult
            {
                IsError = false,
                Client = client,
                Secret = secret,
                Confirmation = secretValidationResult?.Confirmation
            };

            // The success event records the secret's type as the authentication method.
            await RaiseSuccessEventAsync(client.ClientId, secret.Type);

            return success;
        }

        /// <summary>
        /// Raises the success event.
        /// </summary>
        /// <param name="clientId">The client identifier.</param>
        /// <param name="authMethod"></param>
        /// <returns></returns>
        private Task RaiseSuccessEventAsync(string clientId, string authMethod)
        {
            return _events.RaiseAsync(new ClientAuthenticationSuccessEvent(clientId, authMethod));
        }

        /// <summary>
        /// Raises the failure event.
        /// </summary>
        /// <param name="clientId">The client identifier.</param>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        private Task RaiseFailureEventAsync(string clientId, string message)
        {
            return _events.RaiseAsync(new ClientAuthenticationFailureEvent(clientId, message));
        }
    }
}
